/*
 * Draws a flat gas line from a fill shape and two thin edge strips, rearranged whenever
 * Orientation changes and once on load. Horizontal lines use the H fill resource with the edges
 * along the top and bottom. Vertical lines use the V resource with the edges on the left and
 * right. A missing cross-axis size defaults to 8.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace BRAVANIA.UI.Controls;

/// <summary>
/// Flat solid gas line. Fills its bound
/// <see cref="FrameworkElement.Height"/> (horizontal) or <see cref="FrameworkElement.Width"/> (vertical).
/// </summary>
public partial class BRAVANIAGasline : UserControl
{
    public static readonly DependencyProperty OrientationProperty =
        DependencyProperty.Register(
            nameof(Orientation),
            typeof(Orientation),
            typeof(BRAVANIAGasline),
            new FrameworkPropertyMetadata(Orientation.Horizontal, OnOrientationChanged));

    public BRAVANIAGasline()
    {
        InitializeComponent();
        // The change callback does not fire for the default Horizontal value, so applying on load
        // covers that case.
        Loaded += (_, _) => ApplyOrientation();
    }

    public Orientation Orientation
    {
        get => (Orientation)GetValue(OrientationProperty);
        set => SetValue(OrientationProperty, value);
    }

    private static void OnOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is BRAVANIAGasline line) line.ApplyOrientation();
    }

    private void ApplyOrientation()
    {
        if (Orientation == Orientation.Horizontal)
        {
            // An unset Height is NaN; a NaN or non-positive height becomes 8 so the line has
            // thickness, while a positive bound height is kept.
            if (Height <= 0 || double.IsNaN(Height)) Height = 8;
            // A resource reference stays linked to the named resource, so replacing that resource
            // later recolors the line.
            Fill.SetResourceReference(Shape.FillProperty, "Pid.GasLine.Fill.H");
            EdgeA.Height = 1;
            // A NaN width means automatic sizing, so together with Stretch the 1-unit edge spans
            // the full length of the line.
            EdgeA.Width = double.NaN;
            EdgeA.HorizontalAlignment = HorizontalAlignment.Stretch;
            EdgeA.VerticalAlignment = VerticalAlignment.Top;
            EdgeB.Height = 1;
            EdgeB.Width = double.NaN;
            EdgeB.HorizontalAlignment = HorizontalAlignment.Stretch;
            EdgeB.VerticalAlignment = VerticalAlignment.Bottom;
        }
        else
        {
            // Same defaulting as the horizontal branch, applied to Width.
            if (Width <= 0 || double.IsNaN(Width)) Width = 8;
            Fill.SetResourceReference(Shape.FillProperty, "Pid.GasLine.Fill.V");
            EdgeA.Width = 1;
            EdgeA.Height = double.NaN;
            EdgeA.HorizontalAlignment = HorizontalAlignment.Left;
            EdgeA.VerticalAlignment = VerticalAlignment.Stretch;
            EdgeB.Width = 1;
            EdgeB.Height = double.NaN;
            EdgeB.HorizontalAlignment = HorizontalAlignment.Right;
            EdgeB.VerticalAlignment = VerticalAlignment.Stretch;
        }
    }
}
