/*
 * Draws a guided-tour overlay over a bound region of the window: a dimming mask with a rounded
 * hole around the current step's target, a highlight border around that hole, and a tip card with
 * the step's text and navigation buttons. Bind attaches the guide service (and an optional
 * recorder) to the target root, subscribes to session changes, layout passes and mouse-up events
 * in that region, then renders the service's current snapshot. Each session change stores the
 * snapshot, sets visibility and text, and recomputes the target rectangle. Layout passes recompute
 * the rectangle only while the overlay is visible, and redraw only when it moved. Clicks in the
 * region are reported to the service without being handled, and the card buttons call the
 * service's step commands.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using BRAVANIA.UI.Controls.Guides;
using BRAVANIA.UI.Foundation.Localization;

namespace BRAVANIA.UI.Controls
{
    /// <summary>
    /// 全局操作引导宿主。作为 MainWindow 的最上层布局项，绑定到运行时目标根区域，
    /// 在该区域内渲染半透明遮罩、目标高亮与引导卡片。
    /// 不消费目标区域的输入事件，由区域内现有控件继续响应真实业务操作。
    /// </summary>
    public partial class BRAVANIAGuideHost : UserControl
    {
        /// <summary>
        /// Margin added on every side of the target before cutting the mask hole and sizing the
        /// highlight; a 100x40 target becomes a 120x60 hole before clamping to the host.
        /// </summary>
        private const double TargetPadding = 10d;
        /// <summary>
        /// Distance between the target rectangle and the tip card on the chosen side, also counted
        /// in the auto-placement space checks.
        /// </summary>
        private const double TipGap = 14d;

        private readonly GuideTargetLocator _locator = new GuideTargetLocator();

        private IGuideService? _service;
        private IGuideRecorderService? _recorderService;
        private FrameworkElement? _targetRoot;
        /// <summary>
        /// Element resolved for the current step; comparing against it is how a scroll into view
        /// happens only when the target changes. It is cleared whenever no target is found or the
        /// session ends.
        /// </summary>
        private FrameworkElement? _currentTarget;
        private GuideSessionSnapshot? _snapshot;
        /// <summary>
        /// Rectangle last drawn; refreshes from a layout pass compare against it to skip redundant
        /// redraws.
        /// </summary>
        private Rect _renderedTargetRect = Rect.Empty;

        public BRAVANIAGuideHost()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            // A resize changes both the full mask rectangle and the card's clamping bounds; this
            // path uses the default bringIntoView true, so it always redraws.
            SizeChanged += (_, _) => RefreshVisualState();
        }

        /// <summary>
        /// 绑定引导服务和目标根元素。MainWindow 在内容区初始化完成后调用一次。
        /// </summary>
        public void Bind(IGuideService service, FrameworkElement targetRoot, IGuideRecorderService? recorderService = null)
        {
            // Clearing first keeps a second Bind from leaving the previous service's and root's
            // handlers attached.
            Unbind();

            _service = service;
            _targetRoot = targetRoot;
            _recorderService = recorderService;

            _service.AttachRoot(targetRoot);
            _service.SessionChanged += OnSessionChanged;
            _recorderService?.AttachRoot(targetRoot);

            // The final true (handledEventsToo) makes the handler run even after a control inside
            // the region has marked the mouse-up handled, so clicks on real buttons still reach
            // ClickTarget steps.
            targetRoot.AddHandler(UIElement.PreviewMouseLeftButtonUpEvent,
                new MouseButtonEventHandler(OnTargetRootPreviewMouseLeftButtonUp), true);
            targetRoot.LayoutUpdated += OnTargetRootLayoutUpdated;

            // Renders the session that is already current, without waiting for the next
            // SessionChanged.
            UpdateFromSnapshot(_service.Current);
        }

        private void Unbind()
        {
            if (_service != null)
            {
                _service.SessionChanged -= OnSessionChanged;
            }

            if (_targetRoot != null)
            {
                // A fresh delegate over the same instance method compares equal to the one added
                // in Bind, so this removes it.
                _targetRoot.RemoveHandler(UIElement.PreviewMouseLeftButtonUpEvent,
                    new MouseButtonEventHandler(OnTargetRootPreviewMouseLeftButtonUp));
                _targetRoot.LayoutUpdated -= OnTargetRootLayoutUpdated;
            }

            _service = null;
            _targetRoot = null;
            _recorderService = null;
            _currentTarget = null;
            _snapshot = null;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            RefreshVisualState();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            Unbind();
        }

        private void OnSessionChanged(object? sender, GuideSessionChangedEventArgs e)
        {
            // UpdateFromSnapshot touches controls, so a notification raised off the UI thread is
            // posted to the dispatcher instead of run directly.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => UpdateFromSnapshot(e.Snapshot)));
                return;
            }

            UpdateFromSnapshot(e.Snapshot);
        }

        private void OnTargetRootLayoutUpdated(object? sender, EventArgs e)
        {
            // LayoutUpdated fires for layout passes anywhere, so it is ignored while collapsed;
            // passing false means a layout pass never starts a scroll.
            if (Visibility == Visibility.Visible)
            {
                RefreshVisualState(bringIntoView: false);
            }
        }

        /// <summary>
        /// 订阅目标根元素上的预览鼠标抬起事件。当引导步骤等待用户点击目标时，
        /// 查找点击位置最近的引导目标并通知引导服务；本方法绝不吞掉任何输入（handled=false）。
        /// </summary>
        private void OnTargetRootPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var step = _snapshot?.Step;
            // Only steps waiting for a click on a target react; all other clicks pass through
            // untouched.
            if (_service == null || step == null || step.ActionType != GuideActionType.ClickTarget)
            {
                return;
            }

            if (e.OriginalSource is not DependencyObject source)
            {
                return;
            }

            // Walks up from the clicked element to the nearest marked target; the clicked target's
            // key is sent as-is, and matching it against the step is left to the service.
            var element = _locator.FindNearestTarget(source);
            var target = _locator.ReadTarget(element);
            if (target == null)
            {
                return;
            }

            _service.NotifyTargetAction(target.Key, GuideActionType.ClickTarget);
        }

        private void UpdateFromSnapshot(GuideSessionSnapshot snapshot)
        {
            _snapshot = snapshot;
            Visibility = snapshot.IsActive ? Visibility.Visible : Visibility.Collapsed;
            if (!snapshot.IsActive)
            {
                // Forgetting the target means the next session brings its target into view again,
                // even if it is the same element.
                _currentTarget = null;
                return;
            }

            ApplyText(snapshot);
            RefreshVisualState();
        }

        private void ApplyText(GuideSessionSnapshot snapshot)
        {
            var step = snapshot.Step;
            // A failed session disables Previous and Next and hides Skip and Confirm; Cancel is
            // not changed here.
            var isFailed = snapshot.State == GuideRunState.Failed;

            // With no step, the generic guide title is shown and the session message also serves
            // as the description.
            var title = step == null
                ? Loc.T("Controls.Guide.Title", "操作引导")
                : ResolveText(step.TitleKey, step.Title, Loc.T("Controls.Guide.StepTitle", "操作提示"));
            var description = step == null
                ? snapshot.Message ?? string.Empty
                : ResolveText(step.DescriptionKey, step.Description, string.Empty);

            StepTitleText.Text = title;
            StepDescriptionText.Text = description;
            StepMessageText.Text = snapshot.Message ?? string.Empty;
            StepMessageText.Visibility = string.IsNullOrWhiteSpace(snapshot.Message)
                ? Visibility.Collapsed
                : Visibility.Visible;

            // StepIndex is zero-based, so index 2 of 5 shows "3/5"; the text is empty when there
            // are no steps or the index is negative.
            StepProgressText.Text = snapshot.StepCount > 0 && snapshot.StepIndex >= 0
                ? string.Format(Loc.T("Controls.Guide.ProgressFormat", "{0}/{1}"), snapshot.StepIndex + 1, snapshot.StepCount)
                : string.Empty;

            PreviousButton.IsEnabled = snapshot.StepIndex > 0 && !isFailed;
            SkipButton.Visibility = step?.CanSkip == true && !isFailed ? Visibility.Visible : Visibility.Collapsed;
            NextButton.IsEnabled = !isFailed;

            // Confirmation steps swap Next for Confirm, both of which complete the step; in a
            // failed state with confirmation both end up hidden.
            var requiresConfirm = step?.RequiresConfirmation == true
                || step?.ActionType == GuideActionType.Confirm;
            ConfirmButton.Visibility = requiresConfirm && !isFailed ? Visibility.Visible : Visibility.Collapsed;
            NextButton.Visibility = requiresConfirm ? Visibility.Collapsed : Visibility.Visible;
            // The last step (index 4 of 5) labels Next as done instead of next.
            NextButton.Content = snapshot.StepIndex == snapshot.StepCount - 1
                ? Loc.T("Controls.Guide.Done", "完成")
                : Loc.T("Controls.Guide.Next", "下一步");

            ApplyRiskBadge(step);
        }

        private void ApplyRiskBadge(GuideStep? step)
        {
            // Dangerous steps get the danger label; any other non-Safe level gets the confirm
            // label.
            if (step == null || step.RiskLevel == GuideRiskLevel.Safe)
            {
                RiskBadge.Visibility = Visibility.Collapsed;
                return;
            }

            RiskBadge.Visibility = Visibility.Visible;
            RiskText.Text = step.RiskLevel == GuideRiskLevel.Dangerous
                ? Loc.T("Controls.Guide.RiskDanger", "危险步骤")
                : Loc.T("Controls.Guide.RiskConfirm", "需确认");
        }

        private void RefreshVisualState(bool bringIntoView = true)
        {
            // Before load the host's size is not yet valid, and an inactive session has nothing to
            // draw.
            if (!IsLoaded || _snapshot?.IsActive != true)
            {
                return;
            }

            var targetRect = ResolveTargetRect(bringIntoView);
            // A refresh from a layout pass stops here when the target has not moved. A new mask
            // geometry invalidates layout and raises LayoutUpdated again, so it would never settle.
            if (!bringIntoView && targetRect == _renderedTargetRect)
            {
                return;
            }

            // Refreshes with bringIntoView true redraw even when the rectangle is unchanged.
            _renderedTargetRect = targetRect;
            RenderMask(targetRect);
            PositionTipCard(targetRect);
        }

        /// <summary>
        /// 解析当前步骤目标元素的屏幕矩形，并转换为宿主局部坐标。
        /// 仅在目标首次出现时触发一次 BringIntoView，避免 LayoutUpdated 回路。
        /// </summary>
        private Rect ResolveTargetRect(bool bringIntoView)
        {
            var step = _snapshot?.Step;
            // A step without a target key yields an empty rectangle, which means a full mask and a
            // centred card.
            if (_targetRoot == null || step == null || string.IsNullOrWhiteSpace(step.TargetKey))
            {
                _currentTarget = null;
                return Rect.Empty;
            }

            var target = _locator.FindTarget(_targetRoot, step.TargetKey);
            if (target == null)
            {
                _currentTarget = null;
                return Rect.Empty;
            }

            // The scroll happens only for a newly resolved target. The follow-up at Loaded
            // priority runs after the scroll's layout and passes false, so it measures the new
            // position without scrolling again.
            if (bringIntoView && !ReferenceEquals(_currentTarget, target))
            {
                _locator.BringIntoView(target);
                // BringIntoView 触发滚动后，等待布局稳定再次刷新坐标
                Dispatcher.BeginInvoke(new Action(() => RefreshVisualState(bringIntoView: false)), DispatcherPriority.Loaded);
            }

            _currentTarget = target;
            return GetRectRelativeToHost(target);
        }

        private Rect GetRectRelativeToHost(FrameworkElement target)
        {
            // An element that has no size yet, or a host that has no size yet, gives no rectangle.
            if (ActualWidth <= 0 || ActualHeight <= 0 || target.ActualWidth <= 0 || target.ActualHeight <= 0)
            {
                return Rect.Empty;
            }

            // Both corners are mapped to screen coordinates and back into host coordinates, then
            // the result is cut to the host bounds; a target lying wholly outside the host gives
            // an empty rectangle.
            try
            {
                var topLeftScreen = target.PointToScreen(new Point(0, 0));
                var bottomRightScreen = target.PointToScreen(new Point(target.ActualWidth, target.ActualHeight));
                var topLeft = PointFromScreen(topLeftScreen);
                var bottomRight = PointFromScreen(bottomRightScreen);
                var rect = new Rect(topLeft, bottomRight);
                rect.Intersect(new Rect(0, 0, ActualWidth, ActualHeight));
                return rect.Width > 0 && rect.Height > 0 ? rect : Rect.Empty;
            }
            catch (InvalidOperationException)
            {
                // PointToScreen and PointFromScreen throw this when an element is not connected to
                // a presentation source; that case is treated as no target.
                return Rect.Empty;
            }
        }

        /// <summary>
        /// 用 CombinedGeometry Exclude 模式渲染镂空遮罩。无目标时整个宿主被遮罩覆盖。
        /// </summary>
        private void RenderMask(Rect targetRect)
        {
            // Rect rejects negative sizes, so the size is floored at zero.
            var fullGeometry = new RectangleGeometry(new Rect(0, 0, Math.Max(0, ActualWidth), Math.Max(0, ActualHeight)));

            if (targetRect.IsEmpty)
            {
                MaskPath.Data = fullGeometry;
                HighlightBorder.Visibility = Visibility.Collapsed;
                return;
            }

            var padded = InflateAndClamp(targetRect, TargetPadding);
            // The 8-unit radii round the hole's corners.
            var holeGeometry = new RectangleGeometry(padded, 8d, 8d);
            MaskPath.Data = new CombinedGeometry(GeometryCombineMode.Exclude, fullGeometry, holeGeometry);

            HighlightBorder.Visibility = Visibility.Visible;
            // The border takes the same padded rectangle so its outline sits exactly on the hole.
            HighlightBorder.Width = padded.Width;
            HighlightBorder.Height = padded.Height;
            Canvas.SetLeft(HighlightBorder, padded.Left);
            Canvas.SetTop(HighlightBorder, padded.Top);
        }

        private Rect InflateAndClamp(Rect rect, double padding)
        {
            var inflated = rect;
            inflated.Inflate(padding, padding);
            // Clamping keeps the padding inside the host: a target at (0,0,50,20) inflates to
            // (-10,-10,70,40) and is cut to (0,0,60,30).
            inflated.Intersect(new Rect(0, 0, ActualWidth, ActualHeight));
            return inflated;
        }

        /// <summary>
        /// 根据偏好 placement 或自动选择 placement 定位提示卡片，并 clamp 到宿主边界。
        /// </summary>
        private void PositionTipCard(Rect targetRect)
        {
            // Forces a measure after the text change so the card's actual size is current; if it
            // is still unmeasured, the declared Width and a 180 height are used.
            TipCard.UpdateLayout();
            var cardWidth = TipCard.ActualWidth > 0 ? TipCard.ActualWidth : TipCard.Width;
            var cardHeight = TipCard.ActualHeight > 0 ? TipCard.ActualHeight : 180;
            var hostRect = new Rect(0, 0, ActualWidth, ActualHeight);

            Point tipPoint;
            if (targetRect.IsEmpty)
            {
                tipPoint = new Point((hostRect.Width - cardWidth) / 2, (hostRect.Height - cardHeight) / 2);
            }
            else
            {
                tipPoint = ChooseTipPoint(targetRect, cardWidth, cardHeight, _snapshot?.Step?.Placement ?? GuidePlacement.Auto);
            }

            // Keeps a 12-unit margin; Math.Max stops the upper bound falling below 12 when the
            // card is wider than the host. With an 800-wide host and a 360 card, X is limited to
            // 12..428, so 600 becomes 428.
            Canvas.SetLeft(TipCard, Clamp(tipPoint.X, 12, Math.Max(12, hostRect.Width - cardWidth - 12)));
            Canvas.SetTop(TipCard, Clamp(tipPoint.Y, 12, Math.Max(12, hostRect.Height - cardHeight - 12)));
        }

        private Point ChooseTipPoint(Rect targetRect, double cardWidth, double cardHeight, GuidePlacement placement)
        {
            // An explicit placement is used even when it does not fit; only the later clamping
            // keeps the card on screen.
            var resolved = placement == GuidePlacement.Auto
                ? ResolveAutoPlacement(targetRect, cardWidth, cardHeight)
                : placement;

            // Top and Bottom align the card's left edge with the target's, Left and Right align
            // their tops; Bottom and any unlisted value share the default arm.
            return resolved switch
            {
                GuidePlacement.Top => new Point(targetRect.Left, targetRect.Top - cardHeight - TipGap),
                GuidePlacement.Left => new Point(targetRect.Left - cardWidth - TipGap, targetRect.Top),
                GuidePlacement.Right => new Point(targetRect.Right + TipGap, targetRect.Top),
                _ => new Point(targetRect.Left, targetRect.Bottom + TipGap),
            };
        }

        /// <summary>
        /// Auto 策略：下方有空间就放下方，否则尝试上方，再其次右侧、最后左侧。
        /// </summary>
        private GuidePlacement ResolveAutoPlacement(Rect targetRect, double cardWidth, double cardHeight)
        {
            // Example: bottom 500, card 180, host 650 gives 694 > 650, so Bottom fails; with top
            // 300, 300 - 14 - 180 = 106 >= 0 picks Top.
            if (targetRect.Bottom + TipGap + cardHeight <= ActualHeight)
            {
                return GuidePlacement.Bottom;
            }

            if (targetRect.Top - TipGap - cardHeight >= 0)
            {
                return GuidePlacement.Top;
            }

            if (targetRect.Right + TipGap + cardWidth <= ActualWidth)
            {
                return GuidePlacement.Right;
            }

            // Left is returned without a fit check; clamping handles any overflow.
            return GuidePlacement.Left;
        }

        private void PreviousButton_OnClick(object sender, RoutedEventArgs e)
        {
            _service?.MovePrevious();
        }

        private void SkipButton_OnClick(object sender, RoutedEventArgs e)
        {
            _service?.SkipCurrentStep();
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            _service?.Cancel();
        }

        private void ConfirmButton_OnClick(object sender, RoutedEventArgs e)
        {
            _service?.CompleteCurrentStep();
        }

        private void NextButton_OnClick(object sender, RoutedEventArgs e)
        {
            _service?.CompleteCurrentStep();
        }

        /// <summary>
        /// A key always goes through localization, with the direct text (or the fallback if that is
        /// blank) as the default; without a key, the direct text wins unless blank.
        /// </summary>
        private static string ResolveText(string key, string directText, string fallback)
        {
            if (!string.IsNullOrWhiteSpace(key))
            {
                return Loc.T(key, string.IsNullOrWhiteSpace(directText) ? fallback : directText);
            }

            if (!string.IsNullOrWhiteSpace(directText))
            {
                return directText;
            }

            return fallback;
        }

        private static double Clamp(double value, double min, double max)
            => Math.Min(Math.Max(value, min), max);
    }
}
