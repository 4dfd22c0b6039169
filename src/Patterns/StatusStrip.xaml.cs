using System.Windows;
using System.Windows.Controls;

namespace BRAVANIA.UI.Controls.Patterns;

public partial class StatusStrip : UserControl
{
    /// <summary>
    /// Defaults to an empty string so the bound text block shows nothing rather than null.
    /// </summary>
    public static readonly DependencyProperty MessageProperty =
        DependencyProperty.Register(nameof(Message), typeof(string), typeof(StatusStrip), new PropertyMetadata(string.Empty));

    /// <summary>
    /// A strip with no state set shows as Neutral.
    /// </summary>
    public static readonly DependencyProperty StateProperty =
        DependencyProperty.Register(nameof(State), typeof(FeedbackStateKind), typeof(StatusStrip), new PropertyMetadata(FeedbackStateKind.Neutral));

    /// <summary>
    /// Has no default, so the action area stays empty until content is supplied.
    /// </summary>
    public static readonly DependencyProperty ActionContentProperty =
        DependencyProperty.Register(nameof(ActionContent), typeof(object), typeof(StatusStrip));

    public StatusStrip()
    {
        InitializeComponent();
    }

    public string Message
    {
        get => (string)GetValue(MessageProperty);
        set => SetValue(MessageProperty, value);
    }

    public FeedbackStateKind State
    {
        get => (FeedbackStateKind)GetValue(StateProperty);
        set => SetValue(StateProperty, value);
    }

    public object? ActionContent
    {
        get => GetValue(ActionContentProperty);
        set => SetValue(ActionContentProperty, value);
    }
}
