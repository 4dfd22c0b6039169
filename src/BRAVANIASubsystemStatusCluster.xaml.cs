/*
 * A WPF user control that gathers subsystem status items into one panel and picks a display tier
 * from the host window's width: full values, compact indicators, or a single folded badge. When
 * ItemsSource changes or the control loads, it subscribes to the collection's CollectionChanged
 * event and to each item's PropertyChanged event. Every relevant change recomputes the abnormal
 * count, the worst severity and the folded badge text. Hovering opens a detail popup, and leaving
 * starts a grace timer that closes it unless the pointer enters the root or the popup again. A
 * click toggles a pinned state that keeps the popup open. Unloading, or deactivation of the host
 * window, clears the pin and closes the popup; unloading also removes the window and collection
 * handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using BRAVANIA.UI.Foundation.Localization;

namespace BRAVANIA.UI.Controls;

/// <summary>
/// 设备单元状态簇：把多个 <see cref="SubsystemStatusItem"/> 收进一块底板；
/// 按主窗口宽度在「全量值」「缩略指示」档之间切换，仍放不下则折叠为单一状态徽标；
/// 悬浮弹出明细浮层，点击固定/取消。
/// 折叠徽标的聚合文案/聚合严重度由本控件按项目推导。
/// </summary>
public partial class BRAVANIASubsystemStatusCluster : UserControl
{
    /// <summary>
    /// 指针在弹出层与触发器之间移动需要的宽容：鼠标从触发器移入浮层会穿过间隙，
    /// 瞬时判离不延迟的话弹层刚开就闭。关闭走延迟计时器，任一处重新悬浮即取消。
    /// </summary>
    private static readonly TimeSpan PopupCloseGrace = TimeSpan.FromMilliseconds(280);

    /// <summary>
    /// Each tick stops the timer, so one scheduled close fires once; the popup closes only if it is
    /// not pinned at that moment.
    /// </summary>
    private readonly DispatcherTimer _closeTimer;
    /// <summary>
    /// Collection currently subscribed for CollectionChanged. It is null when ItemsSource does not
    /// raise change notifications, or after a detach, and OnLoaded uses null to decide whether to
    /// attach again after an unload.
    /// </summary>
    private INotifyCollectionChanged? _observedCollection;
    /// <summary>
    /// Items whose PropertyChanged is hooked, kept so that a Reset event, which carries no
    /// OldItems, can still release all of them.
    /// </summary>
    private readonly List<INotifyPropertyChanged> _hookedItems = new();
    /// <summary>
    /// Window found at load time, kept so its SizeChanged and Deactivated handlers can be removed
    /// on unload.
    /// </summary>
    private Window? _hostWindow;
    /// <summary>
    /// Set by clicking the root; while true, ScheduleClose returns early and the timer tick leaves
    /// the popup open.
    /// </summary>
    private bool _pinned;

    public BRAVANIASubsystemStatusCluster()
    {
        InitializeComponent();
        _closeTimer = new DispatcherTimer { Interval = PopupCloseGrace };
        _closeTimer.Tick += (_, _) =>
        {
            _closeTimer.Stop();
            if (!_pinned) PART_Popup.IsOpen = false;
        };
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
        // Root and popup content drive one shared timer: leaving the root schedules a close, and
        // entering the popup within the grace period stops it, so the popup survives the gap
        // between them.
        PART_Root.MouseEnter += (_, _) => OpenPopup();
        PART_Root.MouseLeave += (_, _) => ScheduleClose();
        // The tunneling Preview event reaches the root before its children, so a click on an inner
        // element still toggles the pin.
        PART_Root.PreviewMouseLeftButtonUp += OnRootClick;
        PART_PopupRoot.MouseEnter += (_, _) => _closeTimer.Stop();
        PART_PopupRoot.MouseLeave += (_, _) => ScheduleClose();
    }

    public static readonly DependencyProperty ItemsSourceProperty =
        DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(BRAVANIASubsystemStatusCluster),
            new FrameworkPropertyMetadata(null, OnItemsSourceChanged));

    public static readonly DependencyProperty TierProperty =
        DependencyProperty.Register(nameof(Tier), typeof(SubsystemClusterTier), typeof(BRAVANIASubsystemStatusCluster),
            new FrameworkPropertyMetadata(SubsystemClusterTier.Compact, OnTierChanged));

    /// <summary>
    /// This property has no change callback: turning it off keeps the current Tier, and turning it
    /// on takes effect at the next load or window resize.
    /// </summary>
    public static readonly DependencyProperty AutoTierProperty =
        DependencyProperty.Register(nameof(AutoTier), typeof(bool), typeof(BRAVANIASubsystemStatusCluster),
            new FrameworkPropertyMetadata(true));

    /// <summary>
    /// Neither threshold has a change callback, so a new value applies at the next load or resize;
    /// ValueTierMinWidth is tested first and wins wherever both are met.
    /// </summary>
    public static readonly DependencyProperty ValueTierMinWidthProperty =
        DependencyProperty.Register(nameof(ValueTierMinWidth), typeof(double), typeof(BRAVANIASubsystemStatusCluster),
            new FrameworkPropertyMetadata(1600.0));

    public static readonly DependencyProperty CompactTierMinWidthProperty =
        DependencyProperty.Register(nameof(CompactTierMinWidth), typeof(double), typeof(BRAVANIASubsystemStatusCluster),
            new FrameworkPropertyMetadata(1280.0));

    /// <summary>
    /// The CLR setters of this property and the next two are private; RefreshAggregate is the code
    /// shown writing them.
    /// </summary>
    public static readonly DependencyProperty AbnormalCountProperty =
        DependencyProperty.Register(nameof(AbnormalCount), typeof(int), typeof(BRAVANIASubsystemStatusCluster),
            new FrameworkPropertyMetadata(0));

    /// <summary>
    /// Unknown is the starting point of RefreshAggregate, so it is also the result for an empty or
    /// null source.
    /// </summary>
    public static readonly DependencyProperty AggregateSeverityProperty =
        DependencyProperty.Register(nameof(AggregateSeverity), typeof(SubsystemSeverity), typeof(BRAVANIASubsystemStatusCluster),
            new FrameworkPropertyMetadata(SubsystemSeverity.Unknown));

    public static readonly DependencyProperty FoldedSummaryTextProperty =
        DependencyProperty.Register(nameof(FoldedSummaryText), typeof(string), typeof(BRAVANIASubsystemStatusCluster),
            new FrameworkPropertyMetadata(string.Empty));

    /// <summary>
    /// The default text is looked up once, when the type's static fields initialize, and every
    /// instance shares it.
    /// </summary>
    public static readonly DependencyProperty PopupHeaderProperty =
        DependencyProperty.Register(nameof(PopupHeader), typeof(string), typeof(BRAVANIASubsystemStatusCluster),
            new FrameworkPropertyMetadata(Loc.T("Controls.SubsystemCluster.PopupHeader", "设备状态总览")));

    /// <summary>
    /// PopupActions and PopupFooter share one callback, which only shows or hides each slot by
    /// whether its content is null.
    /// </summary>
    public static readonly DependencyProperty PopupActionsProperty =
        DependencyProperty.Register(nameof(PopupActions), typeof(object), typeof(BRAVANIASubsystemStatusCluster),
            new FrameworkPropertyMetadata(null, OnPopupSlotChanged));

    public static readonly DependencyProperty PopupFooterProperty =
        DependencyProperty.Register(nameof(PopupFooter), typeof(object), typeof(BRAVANIASubsystemStatusCluster),
            new FrameworkPropertyMetadata(null, OnPopupSlotChanged));

    /// <summary>装配徽标项的数据集；项须为 <see cref="SubsystemStatusItem"/>。</summary>
    public IEnumerable? ItemsSource
    {
        get => (IEnumerable?)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    /// <summary>当前档位；<see cref="AutoTier"/> 为真时由主窗口宽度驱动。</summary>
    public SubsystemClusterTier Tier
    {
        get => (SubsystemClusterTier)GetValue(TierProperty);
        set => SetValue(TierProperty, value);
    }

    /// <summary>是否按主窗口宽度自动切换档位（全量值档 → 缩略指示档 → 折叠档）。</summary>
    public bool AutoTier
    {
        get => (bool)GetValue(AutoTierProperty);
        set => SetValue(AutoTierProperty, value);
    }

    /// <summary>主窗口宽度不小于该值时用「全量值」档，否则退到「缩略指示」档。</summary>
    public double ValueTierMinWidth
    {
        get => (double)GetValue(ValueTierMinWidthProperty);
        set => SetValue(ValueTierMinWidthProperty, value);
    }

    /// <summary>主窗口宽度不小于该值时用「缩略指示」档，否则退到「折叠」档。</summary>
    public double CompactTierMinWidth
    {
        get => (double)GetValue(CompactTierMinWidthProperty);
        set => SetValue(CompactTierMinWidthProperty, value);
    }

    /// <summary>聚合异常数（折叠档徽标展示）。</summary>
    public int AbnormalCount
    {
        get => (int)GetValue(AbnormalCountProperty);
        private set => SetValue(AbnormalCountProperty, value);
    }

    /// <summary>聚合严重度（所有徽标项最高等级，折叠档徽标着色用）。</summary>
    public SubsystemSeverity AggregateSeverity
    {
        get => (SubsystemSeverity)GetValue(AggregateSeverityProperty);
        private set => SetValue(AggregateSeverityProperty, value);
    }

    /// <summary>折叠档徽标文案（「{0} 异常」/「全部正常」），由<see cref="AbnormalCount"/> 推导。</summary>
    public string FoldedSummaryText
    {
        get => (string)GetValue(FoldedSummaryTextProperty);
        private set => SetValue(FoldedSummaryTextProperty, value);
    }

    /// <summary>浮层页眉文案，默认「设备状态总览」。</summary>
    public string PopupHeader
    {
        get => (string)GetValue(PopupHeaderProperty);
        set => SetValue(PopupHeaderProperty, value);
    }

    /// <summary>浮层自定义动作区（可选）；未设置时动作区隐藏。</summary>
    public object? PopupActions
    {
        get => GetValue(PopupActionsProperty);
        set => SetValue(PopupActionsProperty, value);
    }

    /// <summary>浮层脚注区（可选）；未设置时脚注区隐藏。</summary>
    public object? PopupFooter
    {
        get => GetValue(PopupFooterProperty);
        set => SetValue(PopupFooterProperty, value);
    }

    /// <summary>
    /// The old collection is detached before the new one is attached, so handlers never stay on a
    /// replaced source; the totals are then recomputed for the new items.
    /// </summary>
    private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var cluster = (BRAVANIASubsystemStatusCluster)d;
        cluster.DetachCollection(e.OldValue as IEnumerable);
        cluster.AttachCollection(e.NewValue as IEnumerable);
        cluster.RefreshAggregate();
    }

    private static void OnTierChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((BRAVANIASubsystemStatusCluster)d).ApplyTier();
    }

    private static void OnPopupSlotChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((BRAVANIASubsystemStatusCluster)d).ApplyPopupSlots();
    }

    /// <summary>
    /// OnUnloaded detached the collection, so it is attached again here. When the source does not
    /// raise change notifications, _observedCollection stays null and its items are hooked again,
    /// but HookItems unsubscribes before subscribing, so no handler is added twice.
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        ApplyTier();
        ApplyPopupSlots();
        if (_observedCollection == null) AttachCollection(ItemsSource);
        RefreshAggregate();
        // GetWindow can return null when the control is not inside a Window; width-driven tiers
        // then never run.
        _hostWindow = Window.GetWindow(this);
        if (_hostWindow != null)
        {
            _hostWindow.SizeChanged += OnHostWindowSizeChanged;
            _hostWindow.Deactivated += OnHostWindowDeactivated;
            // The first width pass replaces the Compact default with the tier that matches the
            // window at load time.
            UpdateTierFromWidth(_hostWindow.ActualWidth);
        }
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        _closeTimer.Stop();
        PART_Popup.IsOpen = false;
        _pinned = false;
        if (_hostWindow != null)
        {
            _hostWindow.SizeChanged -= OnHostWindowSizeChanged;
            _hostWindow.Deactivated -= OnHostWindowDeactivated;
            _hostWindow = null;
        }
        // This also sets _observedCollection to null, which lets the next OnLoaded attach again.
        DetachCollection(ItemsSource);
    }

    private void OnHostWindowSizeChanged(object sender, SizeChangedEventArgs e)
    {
        UpdateTierFromWidth(e.NewSize.Width);
    }

    /// <summary>
    /// A pinned popup is closed as well, and the pin is cleared, when the host window loses
    /// activation.
    /// </summary>
    private void OnHostWindowDeactivated(object? sender, EventArgs e)
    {
        _pinned = false;
        _closeTimer.Stop();
        PART_Popup.IsOpen = false;
    }

    /// <summary>
    /// Unpinning goes through the grace timer instead of closing the popup at once.
    /// </summary>
    private void OnRootClick(object sender, MouseButtonEventArgs e)
    {
        _pinned = !_pinned;
        if (_pinned)
            OpenPopup();
        else
            ScheduleClose();
    }

    /// <summary>按宽度判据推导档位；阈值默认全量值 ≥1600、缩略 ≥1280。</summary>
    private void UpdateTierFromWidth(double width)
    {
        // A width of zero or less is ignored, as from a window not yet measured. With the default
        // thresholds, 1600 gives ValueRich, 1400 gives Compact and 1279 gives Folded.
        if (!AutoTier || width <= 0) return;
        Tier = width >= ValueTierMinWidth
            ? SubsystemClusterTier.ValueRich
            : width >= CompactTierMinWidth
                ? SubsystemClusterTier.Compact
                : SubsystemClusterTier.Folded;
    }

    private void ApplyTier()
    {
        if (PART_Items == null || PART_Folded == null) return;
        // Only Folded changes visibility here; ValueRich and Compact both show the item strip and
        // are not told apart in this method.
        var folded = Tier == SubsystemClusterTier.Folded;
        PART_Items.Visibility = folded ? Visibility.Collapsed : Visibility.Visible;
        PART_Folded.Visibility = folded ? Visibility.Visible : Visibility.Collapsed;
    }

    private void ApplyPopupSlots()
    {
        if (PART_PopupActions != null)
            PART_PopupActions.Visibility = PopupActions == null ? Visibility.Collapsed : Visibility.Visible;
        if (PART_PopupFooter != null)
            PART_PopupFooter.Visibility = PopupFooter == null ? Visibility.Collapsed : Visibility.Visible;
    }

    private void OpenPopup()
    {
        // Stopping the timer first keeps a pending close from a recent leave from shutting the
        // popup that was just opened.
        _closeTimer.Stop();
        PART_Popup.IsOpen = true;
    }

    private void ScheduleClose()
    {
        if (_pinned) return;
        // Stop followed by Start restarts the full 280 ms interval from now.
        _closeTimer.Stop();
        _closeTimer.Start();
    }

    /// <summary>
    /// A source that does not raise change notifications still has its current items hooked; only
    /// the collection-level subscription is skipped.
    /// </summary>
    private void AttachCollection(IEnumerable? source)
    {
        if (source is INotifyCollectionChanged observable)
        {
            _observedCollection = observable;
            observable.CollectionChanged += OnCollectionChanged;
        }
        HookItems(source, true);
    }

    /// <summary>
    /// The collection handler is removed from the stored _observedCollection rather than from the
    /// argument, so whatever was attached gets released; items are unhooked from the argument.
    /// </summary>
    private void DetachCollection(IEnumerable? source)
    {
        if (_observedCollection != null)
        {
            _observedCollection.CollectionChanged -= OnCollectionChanged;
            _observedCollection = null;
        }
        HookItems(source, false);
    }

    private void OnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Replace events carry both lists; removing before adding keeps one subscription for an
        // item that appears in both. A Reset event carries no OldItems, so every hooked item is
        // released and the collection's current items are hooked again.
        if (e.Action == NotifyCollectionChangedAction.Reset)
        {
            // The list is copied because HookItems removes entries from _hookedItems while
            // iterating.
            HookItems(_hookedItems.ToArray(), false);
            // Sender is the collection that raised Reset, so its present contents are hooked
            // again.
            HookItems(sender as IEnumerable, true);
        }
        // For Reset both lists are null, and HookItems returns at once on null.
        HookItems(e.OldItems, false);
        HookItems(e.NewItems, true);
        RefreshAggregate();
    }

    /// <summary>
    /// Every item is first unsubscribed and removed from the list, so it ends with at most one
    /// handler and one list entry. With subscribe false, the item stays detached, and items without
    /// PropertyChanged are skipped.
    /// </summary>
    private void HookItems(IEnumerable? items, bool subscribe)
    {
        if (items == null) return;
        foreach (var item in items)
        {
            if (item is not INotifyPropertyChanged notify) continue;
            notify.PropertyChanged -= OnItemPropertyChanged;
            _hookedItems.Remove(notify);
            if (!subscribe) continue;
            notify.PropertyChanged += OnItemPropertyChanged;
            _hookedItems.Add(notify);
        }
    }

    private void OnItemPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // A null PropertyName signals that all properties changed, so it also triggers a refresh.
        if (e.PropertyName is null or nameof(SubsystemStatusItem.Severity))
            RefreshAggregate();
    }

    /// <summary>聚合异常数 = 异常徽标项数；聚合严重度 = 所有徽标项最高等级。</summary>
    private void RefreshAggregate()
    {
        // If three items report IsAbnormal as true, true and false, the count is 2 and the text is
        // the abnormal format filled with 2. The worst severity is the highest enum value found,
        // starting from Unknown.
        var abnormal = 0;
        var worst = SubsystemSeverity.Unknown;
        if (ItemsSource != null)
        {
            foreach (var entry in ItemsSource)
            {
                // Entries that are not SubsystemStatusItem are ignored in the totals, even if
                // their PropertyChanged is hooked.
                if (entry is not SubsystemStatusItem item) continue;
                if (item.IsAbnormal) abnormal++;
                if (item.Severity > worst) worst = item.Severity;
            }
        }
        AbnormalCount = abnormal;
        AggregateSeverity = worst;
        FoldedSummaryText = abnormal > 0
            ? string.Format(Loc.T("Controls.SubsystemCluster.AbnormalCount", "{0} 异常"), abnormal)
            : Loc.T("Controls.SubsystemCluster.AllNormal", "全部正常");
    }
}
