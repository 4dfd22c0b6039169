/*
 * Draws a pipe with a flow overlay whose visibility, stroke thickness, color, rotation and
 * dash-offset animation all come from five dependency properties. Every property change, and the
 * Loaded event, funnels into ApplyVisual, which rebuilds the whole visual. Unloaded stops the
 * animation, and SizeChanged resizes the overlay and body to the control's actual size.
 * ApplyVisual always tears down the previous storyboard before deciding whether to start one, so
 * at most one is held at a time.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace BRAVANIA.UI.Controls;

/// <summary>
/// Shows a running flow inside a pipe. <see cref="IsFlowing"/> controls visibility,
/// <see cref="IsSlowFlowing"/> enables the dash-offset animation, and
/// <see cref="GasType"/> selects the tube color.
/// </summary>
public partial class BRAVANIAFlowPipe : UserControl
{
    // Frozen singletons — every PID flow pipe, everywhere, resolves to one of these five
    // Brush instances instead of allocating and freezing a brand new one per pipe per color
    // change. CreateFrozen is safe at class-initialization time:
    // no Application resource or DependencyObject access involved, just a Color value.
    private static readonly SolidColorBrush CarrierGasBrush = CreateFrozen(Colors.Green);
    private static readonly SolidColorBrush MoBrush = CreateFrozen(Colors.DarkRed);
    private static readonly SolidColorBrush N2Brush = CreateFrozen(Colors.LightYellow);
    private static readonly SolidColorBrush HydrideBrush = CreateFrozen(Colors.Navy);
    private static readonly SolidColorBrush ExhaustBrush = CreateFrozen(Colors.Gray);

    /// <summary>
    /// The storyboard currently driving the dash offset, or null when nothing animates; ApplyVisual
    /// replaces it and StopAnimation clears it.
    /// </summary>
    private Storyboard? _flowStoryboard;

    public BRAVANIAFlowPipe()
    {
        InitializeComponent();
        // Property callbacks can fire before the control is loaded, and ApplyVisual then skips the
        // animation because IsLoaded is false, so the visual is applied again here once loading
        // completes.
        Loaded += (_, _) => ApplyVisual();
        // A pipe removed from the tree keeps no running storyboard; loading it again goes back
        // through ApplyVisual.
        Unloaded += (_, _) => StopAnimation();
        // Dimensions come only from the pipe's own actual size — the flow
        // overlay is a same-size child, so it always matches whatever the pipe renders as.
        SizeChanged += (_, _) => LayoutOverlay();
    }

    public bool IsFlowing
    {
        get => (bool)GetValue(IsFlowingProperty);
        set => SetValue(IsFlowingProperty, value);
    }

    public bool IsSlowFlowing
    {
        get => (bool)GetValue(IsSlowFlowingProperty);
        set => SetValue(IsSlowFlowingProperty, value);
    }

    public Orientation Orientation
    {
        get => (Orientation)GetValue(OrientationProperty);
        set => SetValue(OrientationProperty, value);
    }

    public bool IsReverse
    {
        get => (bool)GetValue(IsReverseProperty);
        set => SetValue(IsReverseProperty, value);
    }

    public PidGasType GasType
    {
        get => (PidGasType)GetValue(GasTypeProperty);
        set => SetValue(GasTypeProperty, value);
    }

    public static readonly DependencyProperty IsFlowingProperty =
        DependencyProperty.Register(
            nameof(IsFlowing),
            typeof(bool),
            typeof(BRAVANIAFlowPipe),
            new FrameworkPropertyMetadata(false, OnFlowVisualChanged));

    public static readonly DependencyProperty IsSlowFlowingProperty =
        DependencyProperty.Register(
            nameof(IsSlowFlowing),
            typeof(bool),
            typeof(BRAVANIAFlowPipe),
            new FrameworkPropertyMetadata(false, OnFlowVisualChanged));

    public static readonly DependencyProperty OrientationProperty =
        DependencyProperty.Register(
            nameof(Orientation),
            typeof(Orientation),
            typeof(BRAVANIAFlowPipe),
            new FrameworkPropertyMetadata(Orientation.Horizontal, OnFlowVisualChanged));

    public static readonly DependencyProperty IsReverseProperty =
        DependencyProperty.Register(
            nameof(IsReverse),
            typeof(bool),
            typeof(BRAVANIAFlowPipe),
            new FrameworkPropertyMetadata(false, OnFlowVisualChanged));

    public static readonly DependencyProperty GasTypeProperty =
        DependencyProperty.Register(
            nameof(GasType),
            typeof(PidGasType),
            typeof(BRAVANIAFlowPipe),
            new FrameworkPropertyMetadata(PidGasType.CarrierGas, OnFlowVisualChanged));

    /// <summary>
    /// Shared callback for all five properties, so any single change recomputes every visual aspect
    /// rather than patching one.
    /// </summary>
    private static void OnFlowVisualChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is BRAVANIAFlowPipe pipe) pipe.ApplyVisual();
    }

    private void LayoutOverlay()
    {
        // Before the first layout pass the actual size is 0, and skipping then avoids collapsing
        // the children to zero size.
        if (ActualWidth <= 0 || ActualHeight <= 0) return;

        FlowPath.Width = ActualWidth;
        FlowPath.Height = ActualHeight;
        PipeBody.Width = ActualWidth;
        PipeBody.Height = ActualHeight;
    }

    private void ApplyVisual()
    {
        LayoutOverlay();
        // Vertical pipes reuse the horizontal geometry, turned 90 degrees by the Rotate transform.
        Rotate.Angle = Orientation == Orientation.Vertical ? 90 : 0;
        FlowPath.Stroke = ResolveStroke(GasType);
        FlowPath.StrokeThickness = IsFlowing ? 5 : 3;
        // Collapsing the control itself, not only the path, makes an idle pipe take no layout
        // space.
        Visibility = IsFlowing ? Visibility.Visible : Visibility.Collapsed;
        FlowPath.Visibility = IsFlowing ? Visibility.Visible : Visibility.Collapsed;

        // Stopping first means a property change never leaves two storyboards running or a stale
        // offset; when no animation is wanted, the method returns with the offset reset to 0.
        StopAnimation();
        if (!IsFlowing || !IsSlowFlowing || !IsLoaded) return;

        // IsReverse only flips the sign: the offset moves 70 units over each 10-second cycle, 7
        // units per second, in one direction or the other.
        var by = IsReverse ? 70.0 : -70.0;
        var animation = new DoubleAnimation
        {
            By = by,
            Duration = TimeSpan.FromSeconds(10),
            RepeatBehavior = RepeatBehavior.Forever
        };
        // At 10 frames per second and 7 units per second, each frame steps the offset by 0.7
        // units.
        Timeline.SetDesiredFrameRate(animation, 10);
        _flowStoryboard = new Storyboard();
        Storyboard.SetTarget(animation, FlowPath);
        Storyboard.SetTargetProperty(animation, new PropertyPath(Shape.StrokeDashOffsetProperty));
        _flowStoryboard.Children.Add(animation);
        _flowStoryboard.Begin();
    }

    /// <summary>
    /// Any value not listed, CarrierGas included, falls back to the green carrier brush.
    /// </summary>
    private static Brush ResolveStroke(PidGasType gasType) => gasType switch
    {
        PidGasType.MO => MoBrush,
        PidGasType.N2 => N2Brush,
        PidGasType.Hydride => HydrideBrush,
        PidGasType.Exhaust => ExhaustBrush,
        _ => CarrierGasBrush,
    };

    private void StopAnimation()
    {
        _flowStoryboard?.Stop();
        _flowStoryboard = null;
        // Passing null detaches any animation still applied to the property, so the local value of
        // 0 set next actually takes effect and a restarted animation begins from a known offset.
        FlowPath.BeginAnimation(Shape.StrokeDashOffsetProperty, null);
        FlowPath.StrokeDashOffset = 0;
    }

    /// <summary>
    /// A frozen brush cannot be modified, which is what lets one instance be shared by every pipe.
    /// </summary>
    private static SolidColorBrush CreateFrozen(Color color)
    {
        var brush = new SolidColorBrush(color);
        brush.Freeze();
        return brush;
    }
}
