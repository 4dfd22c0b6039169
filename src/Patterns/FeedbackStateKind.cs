namespace BRAVANIA.UI.Controls.Patterns;

/// <summary>Feedback state that a <see cref="StatusStrip"/> shows.</summary>
public enum FeedbackStateKind
{
    Neutral,
    Info,
    Success,
    Warning,
    Error
}
