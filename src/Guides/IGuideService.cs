using System;
using System.Windows;

namespace BRAVANIA.UI.Controls.Guides;

/// <summary>The state of a guide session at one moment; StepIndex is 0-based.</summary>
public sealed class GuideSessionSnapshot
{
    public bool IsActive { get; init; }
    public GuideStep? Step { get; init; }
    public GuideRunState State { get; init; }
    public string? Message { get; init; }
    public int StepIndex { get; init; }
    public int StepCount { get; init; }
}

public sealed class GuideSessionChangedEventArgs : EventArgs
{
    public GuideSessionChangedEventArgs(GuideSessionSnapshot snapshot)
    {
        Snapshot = snapshot;
    }

    public GuideSessionSnapshot Snapshot { get; }
}

/// <summary>
/// Runs guide sessions. The using program hands it to <see cref="BRAVANIAGuideHost.Bind"/>;
/// SessionChanged may be raised on any thread.
/// </summary>
public interface IGuideService
{
    GuideSessionSnapshot Current { get; }
    event EventHandler<GuideSessionChangedEventArgs>? SessionChanged;
    void AttachRoot(FrameworkElement root);
    void NotifyTargetAction(string key, GuideActionType actionType);
    void MovePrevious();
    void SkipCurrentStep();
    void Cancel();
    void CompleteCurrentStep();
}

/// <summary>Records guides from the user's actions; handed in by the using program, optional.</summary>
public interface IGuideRecorderService
{
    void AttachRoot(FrameworkElement root);
}
