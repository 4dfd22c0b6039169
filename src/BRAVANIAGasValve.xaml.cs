/*
 * A WPF control that shows a valve as an open image and a closed image, turning and fading them to
 * match IsOpen, dimming and disabling itself when IsAvailable is false, and passing left clicks to
 * a bound command. The images are loaded from packed resources on Loaded, and again when the
 * orientation changes after load. ApplyOpenState does nothing until images exist. The first state
 * applied after load snaps into place, and later IsOpen changes run a storyboard looked up by key.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace BRAVANIA.UI.Controls;

public partial class BRAVANIAGasValve : UserControl
{
    /// <summary>
    /// Changes made before Loaded are dropped because images aren't ready yet, and OnLoaded then
    /// applies the current value without animation.
    /// </summary>
    public static readonly DependencyProperty IsOpenProperty =
        DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(BRAVANIAGasValve),
            new FrameworkPropertyMetadata(false, OnIsOpenChanged));

    public static readonly DependencyProperty IsAvailableProperty =
        DependencyProperty.Register(nameof(IsAvailable), typeof(bool), typeof(BRAVANIAGasValve),
            new FrameworkPropertyMetadata(true, OnAvailabilityChanged));

    public static readonly DependencyProperty LabelProperty =
        DependencyProperty.Register(nameof(Label), typeof(string), typeof(BRAVANIAGasValve),
            new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty ToggleCommandProperty =
        DependencyProperty.Register(nameof(ToggleCommand), typeof(ICommand), typeof(BRAVANIAGasValve),
            new PropertyMetadata(null));

    public static readonly DependencyProperty ValveOpenOrientationProperty =
        DependencyProperty.Register(nameof(ValveOpenOrientation), typeof(Orientation), typeof(BRAVANIAGasValve),
            new FrameworkPropertyMetadata(Orientation.Horizontal, OnOrientationChanged));

    private const string PackRoot = "pack://application:,,,/BRAVANIA.UI.Controls;component/Resources/Valve/";
    /// <summary>
    /// Set by LoadImages and never cleared; it stops ApplyOpenState from touching the rotation or
    /// opacity before any image is loaded.
    /// </summary>
    private bool _imagesReady;
    /// <summary>
    /// Holds the last state that was applied, and stays null until then so that the first
    /// application snaps instead of animating.
    /// </summary>
    private bool? _lastOpen;

    public BRAVANIAGasValve()
    {
        InitializeComponent();
        this.MouseLeftButtonUp += OnMouseLeftButtonUp;
        this.Loaded += OnLoaded;
    }

    public bool IsOpen
    {
        get => (bool)GetValue(IsOpenProperty);
        set => SetValue(IsOpenProperty, value);
    }

    public bool IsAvailable
    {
        get => (bool)GetValue(IsAvailableProperty);
        set => SetValue(IsAvailableProperty, value);
    }

    public string Label
    {
        get => (string)GetValue(LabelProperty);
        set => SetValue(LabelProperty, value);
    }

    public ICommand? ToggleCommand
    {
        get => (ICommand?)GetValue(ToggleCommandProperty);
        set => SetValue(ToggleCommandProperty, value);
    }

    public Orientation ValveOpenOrientation
    {
        get => (Orientation)GetValue(ValveOpenOrientationProperty);
        set => SetValue(ValveOpenOrientationProperty, value);
    }

    private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is BRAVANIAGasValve valve)
        {
            valve.ApplyOpenState(animate: true);
        }
    }

    private static void OnAvailabilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is BRAVANIAGasValve valve)
        {
            valve.Opacity = valve.IsAvailable ? 1.0 : 0.4;
            valve.IsEnabled = valve.IsAvailable;
        }
    }

    private static void OnOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Before load there is nothing to reload, because OnLoaded reads the current orientation
        // when it loads the images.
        if (d is BRAVANIAGasValve valve && valve.IsLoaded)
        {
            valve.LoadImages();
        }
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        LoadImages();
        // Applied here as well so the dimmed and disabled look holds on load even if the change
        // callback never ran.
        Opacity = IsAvailable ? 1.0 : 0.4;
        IsEnabled = IsAvailable;
        ApplyOpenState(animate: false);
    }

    private void LoadImages()
    {
        var openPng = ValveOpenOrientation == Orientation.Horizontal
            ? "valveopenvertical.png"
            : "valveopenhorizontal.png";
        var closePng = ValveOpenOrientation == Orientation.Vertical
            ? "valveclosevertical.png"
            : "valveclosehorizontal.png";

        ImgValveOpen.Source = LoadBitmap(openPng);
        ImgValveClose.Source = LoadBitmap(closePng);
        _imagesReady = true;
    }

    private static BitmapImage LoadBitmap(string fileName)
    {
        var bmp = new BitmapImage();
        bmp.BeginInit();
        bmp.UriSource = new Uri($"{PackRoot}{fileName}", UriKind.Absolute);
        // OnLoad reads the whole image during EndInit, and Freeze makes the bitmap read-only so it
        // can be shared.
        bmp.CacheOption = BitmapCacheOption.OnLoad;
        bmp.EndInit();
        bmp.Freeze();
        return bmp;
    }

    private void ApplyOpenState(bool animate)
    {
        if (!_imagesReady)
        {
            return;
        }

        // Only animated calls are skipped when the state is unchanged, so OnLoaded can always
        // reapply the pose.
        if (_lastOpen == IsOpen && animate)
        {
            return;
        }

        bool? previous = _lastOpen;
        _lastOpen = IsOpen;

        // For example, on the first call previous is null, so IsOpen true sets the angle to 90 and
        // hides the closed image at once.
        if (!animate || previous is null)
        {
            Rotate.Angle = IsOpen ? 90 : 0;
            ImgValveClose.Opacity = IsOpen ? 0 : 1;
            return;
        }

        string resourceKey = IsOpen ? "OpenValveStoryBoard" : "CloseValveStoryBoard";
        // If the resource key is missing, nothing moves, but _lastOpen already holds the new
        // state.
        if (TryFindResource(resourceKey) is Storyboard storyboard)
        {
            // Names used inside the storyboard are resolved from this control, so it must contain
            // the targets they refer to.
            storyboard.Begin(this, isControllable: true);
        }
    }

    private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        // A null command or CanExecute false leaves the click unhandled, so it keeps bubbling to
        // parent elements.
        if (ToggleCommand?.CanExecute(null) == true)
        {
            ToggleCommand.Execute(null);
            e.Handled = true;
        }
    }
}
