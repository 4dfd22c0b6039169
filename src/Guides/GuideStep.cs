namespace BRAVANIA.UI.Controls.Guides;

/// <summary>What a step waits for before it is done.</summary>
public enum GuideActionType
{
    None,
    ClickTarget,
    Confirm
}

public enum GuideRunState
{
    Idle,
    Running,
    Completed,
    Cancelled,
    Failed
}

public enum GuideRiskLevel
{
    Safe,
    Caution,
    Dangerous
}

/// <summary>Where the tip card goes beside the target; Auto lets the host choose.</summary>
public enum GuidePlacement
{
    Auto,
    Top,
    Bottom,
    Left,
    Right
}

/// <summary>
/// One step of a guide. The texts are never null: an empty key means the direct text is shown as
/// it is, and an empty TargetKey means the step has no target to highlight.
/// </summary>
public sealed class GuideStep
{
    public string TargetKey { get; init; } = string.Empty;
    public string TitleKey { get; init; } = string.Empty;
    public string Title { get; init; } = string.Empty;
    public string DescriptionKey { get; init; } = string.Empty;
    public string Description { get; init; } = string.Empty;
    public GuideActionType ActionType { get; init; }
    public bool CanSkip { get; init; }
    public bool RequiresConfirmation { get; init; }
    public GuideRiskLevel RiskLevel { get; init; }
    public GuidePlacement Placement { get; init; }
}
