/*
 * A WPF control that shows a vacuum pump as one of four packaged PNG images, chosen from
 * IsAvailable, IsFault and IsRunning. Each of these three properties calls ApplyVisual when it
 * changes. Loaded calls it once more, so an image is set even when every property keeps its
 * default and no change callback fires. Label has no callback and does not affect the image.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace BRAVANIA.UI.Controls;

/// <summary>
/// 真空泵 PNG 图示：按运转状态切换 pump_on/pump_off 图，
/// 可用性/故障经 <see cref="IsAvailable"/>/<see cref="IsFault"/> 切换 pump_warning/pump_error。
/// </summary>
public partial class BRAVANIAVacPumpGlyph : UserControl
{
    /// <summary>
    /// Base pack URI of the pump images inside this assembly; Load appends the file name to it.
    /// </summary>
    private const string PackRoot = "pack://application:,,,/BRAVANIA.UI.Controls;component/Resources/Pump/";

    public static readonly DependencyProperty IsRunningProperty =
        DependencyProperty.Register(nameof(IsRunning), typeof(bool), typeof(BRAVANIAVacPumpGlyph),
            new FrameworkPropertyMetadata(false, OnVisualChanged));

    public static readonly DependencyProperty IsAvailableProperty =
        DependencyProperty.Register(nameof(IsAvailable), typeof(bool), typeof(BRAVANIAVacPumpGlyph),
            new FrameworkPropertyMetadata(true, OnVisualChanged));

    public static readonly DependencyProperty IsFaultProperty =
        DependencyProperty.Register(nameof(IsFault), typeof(bool), typeof(BRAVANIAVacPumpGlyph),
            new FrameworkPropertyMetadata(false, OnVisualChanged));

    public static readonly DependencyProperty LabelProperty =
        DependencyProperty.Register(nameof(Label), typeof(string), typeof(BRAVANIAVacPumpGlyph),
            new PropertyMetadata("Pump"));

    public BRAVANIAVacPumpGlyph()
    {
        InitializeComponent();
        Loaded += (_, _) => ApplyVisual();
    }

    public bool IsRunning
    {
        get => (bool)GetValue(IsRunningProperty);
        set => SetValue(IsRunningProperty, value);
    }

    public bool IsAvailable
    {
        get => (bool)GetValue(IsAvailableProperty);
        set => SetValue(IsAvailableProperty, value);
    }

    public bool IsFault
    {
        get => (bool)GetValue(IsFaultProperty);
        set => SetValue(IsFaultProperty, value);
    }

    public string Label
    {
        get => (string)GetValue(LabelProperty);
        set => SetValue(LabelProperty, value);
    }

    private static void OnVisualChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is BRAVANIAVacPumpGlyph glyph)
            glyph.ApplyVisual();
    }

    private void ApplyVisual()
    {
        // Unavailable dims the control and takes precedence over fault, which takes precedence
        // over running. For example, IsAvailable false with IsFault true shows the warning image
        // at 0.45 opacity.
        Opacity = IsAvailable ? 1.0 : 0.45;
        if (!IsAvailable)
        {
            PumpImage.Source = Load("pump_warning.png");
            return;
        }

        if (IsFault)
        {
            PumpImage.Source = Load("pump_error.png");
            return;
        }

        PumpImage.Source = Load(IsRunning ? "pump_on.png" : "pump_off.png");
    }

    private static BitmapImage Load(string fileName)
    {
        // Each call decodes a fresh bitmap. OnLoad reads the whole image during EndInit, and
        // Freeze makes the bitmap unmodifiable and usable from any thread.
        var image = new BitmapImage();
        image.BeginInit();
        image.UriSource = new Uri(PackRoot + fileName, UriKind.Absolute);
        image.CacheOption = BitmapCacheOption.OnLoad;
        image.EndInit();
        image.Freeze();
        return image;
    }
}
