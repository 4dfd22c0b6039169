/*
 * Shows a message beside an accent element whose background colour follows a feedback state.
 * Message and ActionContent are stored as plain dependency properties with no callbacks, while
 * State carries a change callback that repaints the accent through ResolveAccent; the constructor
 * also paints it once.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BRAVANIA.UI.Controls.Patterns;

public partial class StatusStrip : UserControl
{
    public static readonly DependencyProperty MessageProperty =
        DependencyProperty.Register(nameof(Message), typeof(string), typeof(StatusStrip), new PropertyMetadata(string.Empty));

    /// <summary>
    /// Neutral is the default, so setting State to Neutral on a new strip raises no callback.
    /// </summary>
    public static readonly DependencyProperty StateProperty =
        DependencyProperty.Register(nameof(State), typeof(FeedbackStateKind), typeof(StatusStrip), new PropertyMetadata(FeedbackStateKind.Neutral, OnStateChanged));

    public static readonly DependencyProperty ActionContentProperty =
        DependencyProperty.Register(nameof(ActionContent), typeof(object), typeof(StatusStrip));

    public StatusStrip()
    {
        InitializeComponent();
        // The default Neutral raises no change, so the accent is painted once here.
        Accent.Background = ResolveAccent(State);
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

    private static void OnStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // The callback is static, so the instance is recovered from the sender before repainting.
        if (d is StatusStrip strip)
        {
            strip.Accent.Background = ResolveAccent((FeedbackStateKind)e.NewValue);
        }
    }

    /// <summary>
    /// Each listed state maps to a fixed brush, for example Warning to Orange; Neutral and any
    /// unlisted value fall back to Gray.
    /// </summary>
    private static Brush ResolveAccent(FeedbackStateKind state) => state switch
    {
        FeedbackStateKind.Info => Brushes.SteelBlue,
        FeedbackStateKind.Success => Brushes.ForestGreen,
        FeedbackStateKind.Warning => Brushes.Orange,
        FeedbackStateKind.Error => Brushes.Firebrick,
        _ => Brushes.Gray,
    };
}
