using BRAVANIA.UI.Foundation.Mvvm;

namespace BRAVANIA.UI.Controls;

/// <summary>Width tiers of <see cref="BRAVANIASubsystemStatusCluster"/>, widest first.</summary>
public enum SubsystemClusterTier
{
    ValueRich,
    Compact,
    Folded
}

/// <summary>
/// The cluster compares severities numerically, so the member order matters: the worst is last.
/// </summary>
public enum SubsystemSeverity
{
    Unknown,
    Normal,
    Warning,
    Fault
}

/// <summary>
/// One badge of the subsystem status cluster. ToString returns the label, so the cluster's
/// template-less item lists show it as it is.
/// </summary>
public sealed class SubsystemStatusItem : ObservableObject
{
    private SubsystemSeverity _severity;

    public string Label { get; set; } = string.Empty;

    public SubsystemSeverity Severity
    {
        get => _severity;
        set
        {
            if (SetProperty(ref _severity, value))
                OnPropertyChanged(nameof(IsAbnormal));
        }
    }

    /// <summary>True from Warning up.</summary>
    public bool IsAbnormal => _severity >= SubsystemSeverity.Warning;

    public override string ToString() => Label;
}
