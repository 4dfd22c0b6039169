/*
 * Builds the equipment home-page state from an injected host. The host supplies the equipment
 * service and optional OEE, alarm, recipe, variable, production-run, dialog and flow-orchestration
 * services. The view is built first from the equipment's current snapshot. It is then kept current
 * by event-bus subscriptions plus two dispatcher timers: alarms every 2 s and component values
 * every 500 ms. Off-thread callbacks are re-posted to the UI dispatcher when one exists, and most
 * refresh paths return early once the object is inactive or disposed. SetActive pauses and resumes
 * the polling, and Dispose cancels the subscriptions, timers and station cards.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.Input;
using BRAVANIA.Equipment.Abstractions;
using BRAVANIA.Core.Abstractions;
using BRAVANIA.Core.Events;
using BRAVANIA.Core.Models;
using BRAVANIA.Core.Security;
using BRAVANIA.Equipment.Events;
using BRAVANIA.Equipment.States;
using BRAVANIA.Flow.Models;
using BRAVANIA.Plugin.SDK.Logging;
using BRAVANIA.Recipe.Events;
using BRAVANIA.UI.Foundation.Localization;
using BRAVANIA.UI.Foundation.Mvvm;

using ProductionRunProjection = BRAVANIA.Plugin.SDK.ProductionRunProjection;

namespace BRAVANIA.UI.Controls.ViewModels;

/// <summary>
/// 设备主页 ViewModel。
/// 订阅 EqpRuntimeChangedEvent 刷新状态；有 OEE 服务时刷新 OEE 指标，
/// 否则这些字段保持占位。
/// </summary>
public sealed partial class EqpCockpitViewModel : ObservableObject, IDisposable
{
    private readonly EqpCockpitHost _host;
    /// <summary>
    /// Null when no WPF Application exists; every marshalling check then falls through and the
    /// callback runs on the calling thread.
    /// </summary>
    private readonly Dispatcher? _dispatcher;
    private readonly DispatcherTimer? _alarmPollTimer;
    private readonly DispatcherTimer? _valuePollTimer;
    private readonly IDisposable? _oeeSubscription;
    private readonly IDisposable? _recipeSubscription;
    private readonly IDisposable? _runtimeSubscription;
    private readonly IDisposable? _alarmTriggeredSubscription;
    private readonly IDisposable? _alarmClearedSubscription;
    private readonly IDisposable? _alarmChangedSubscription;

    /// <summary>
    /// Shown wherever a value is unknown or cannot be derived, e.g. UPH before one second of run
    /// time.
    /// </summary>
    private const string ValuePlaceholder = "--";

    private string _equipmentName = string.Empty;
    /// <summary>
    /// Starts at the enum default and gets its first real value in RebuildFromCurrent.
    /// </summary>
    private EquipmentState _equipmentState;
    private string _oeeValueText = ValuePlaceholder;
    private string _oeeSplitText = string.Empty;
    private string _productionTotalText = ValuePlaceholder;
    private string _productionGoodText = "0";
    private string _productionDefectText = "0";
    private string _yieldText = ValuePlaceholder;
    private string _uphText = ValuePlaceholder;
    private string _avgCycleText = ValuePlaceholder;
    /// <summary>
    /// Placeholder with the same HH:MM:SS shape that FormatDuration produces.
    /// </summary>
    private string _runTimeText = "--:--:--";
    private int _activeAlarmCount;
    private string _activeAlarmText = string.Empty;
    private bool _hasActiveAlarms;
    private string _safetyLoopText = string.Empty;
    private bool _safetyLoopOk = true;
    private bool _hasProductionRun;
    private string _productionJobText = ValuePlaceholder;
    private string _productionCorrelationText = ValuePlaceholder;
    private string _productionActivationText = ValuePlaceholder;
    private string _productionFlowRunText = ValuePlaceholder;
    private string _productionProcessRunText = ValuePlaceholder;
    private string _productionJobStatusText = ValuePlaceholder;
    private string _productionMaterialStatusText = ValuePlaceholder;
    private string _productionRunReasonText = string.Empty;
    private string? _currentRecipeName;
    private string? _selectedRecipeName;
    private bool _hasOee;
    private bool _hasAlarmSource;
    /// <summary>
    /// Starts true so the constructor's first refreshes run; SetActive toggles it.
    /// </summary>
    private bool _isActive = true;
    private bool _disposed;
    /// <summary>
    /// Set on the first failed alarm refresh and cleared on success, so a failure streak is logged
    /// once instead of every 2 s tick.
    /// </summary>
    private bool _alarmRefreshFailing;
    /// <summary>
    /// Same once-per-streak logging guard for the 500 ms component value poll.
    /// </summary>
    private bool _componentValueRefreshFailing;

    public EqpCockpitViewModel(EqpCockpitHost host)
    {
        // A host with no Equipment service is rejected as well, since every rebuild, reset and
        // emergency stop depends on it.
        ArgumentNullException.ThrowIfNull(host);
        if (host.Equipment == null)
        {
            throw new ArgumentNullException(nameof(host));
        }

        _host = host;
        // Captured once; null outside a running WPF application.
        _dispatcher = Application.Current?.Dispatcher;
        Stations = [];
        TopAlarms = [];
        RecipeNames = [];

        // The production-run view is seeded from the current projection before any Changed event
        // arrives, so an already active run shows at once.
        if (_host.ProductionRuns != null)
        {
            _host.ProductionRuns.Changed += OnProductionRunChanged;
            ProductionRunProjection? current = _host.ProductionRuns.Current;
            if (current != null)
            {
                ApplyProductionRun(current);
            }
        }

        // Both flags are fixed at construction; the setters are never called with other values.
        _hasOee = _host.Oee != null;
        _hasAlarmSource = _host.Alarm != null;

        // Must run before the event subscriptions so the first runtime event has stations to
        // compare against.
        RebuildFromCurrent();

        // The event payload is ignored; every runtime change re-reads the equipment snapshot.
        _runtimeSubscription = _host.EventBus?.Subscribe<EqpRuntimeChangedEvent>(_ => OnRuntimeChanged(this, EventArgs.Empty));

        if (_host.Oee != null)
        {
            _oeeSubscription = _host.EventBus?.Subscribe<OeeDataChangedEvent>(_ => OnOeeChanged());
            RefreshOeeKpis();
        }

        // Alarms are refreshed both by events and by polling, so the list still updates when an
        // event is missed. Events whose Alarm is null are dropped.
        if (_host.Alarm != null)
        {
            _alarmTriggeredSubscription = _host.EventBus?.Subscribe<AlarmTriggeredEvent>(e =>
            {
                if (e.Alarm != null)
                {
                    OnAlarmEvent(e.Alarm);
                }
            });
            _alarmClearedSubscription = _host.EventBus?.Subscribe<AlarmClearedEvent>(e =>
            {
                if (e.Alarm != null)
                {
                    OnAlarmEvent(e.Alarm);
                }
            });
            _alarmChangedSubscription = _host.EventBus?.Subscribe<AlarmChangedEvent>(e => OnAlarmChangedEvent(e.Args));
            // Fills the alarm list immediately instead of waiting for the first 2 s tick.
            RefreshAlarms();
            // Background priority keeps polling below input and rendering work. The fallback
            // dispatcher is the constructing thread's own.
            _alarmPollTimer = new DispatcherTimer(DispatcherPriority.Background, _dispatcher ?? Dispatcher.CurrentDispatcher)
            {
                Interval = TimeSpan.FromSeconds(2)
            };
            _alarmPollTimer.Tick += (_, _) => RefreshAlarms();
            _alarmPollTimer.Start();
        }

        if (_host.Recipe != null)
        {
            _recipeSubscription = _host.EventBus?.Subscribe<RecipeChangedEvent>(e => OnRecipeChanged(e.RecipeName));
            // Loading recipe names is asynchronous, so it is not awaited in the constructor; the
            // helper is given the label used when reporting a failure.
            AsyncUi.FireAndForget(
                InitializeRecipesAsync,
                "EquipmentCockpit.InitializeRecipes");
        }

        if (_host.Variables != null)
        {
            // Polls every 500 ms, then refreshes once immediately so values appear before the
            // first tick.
            _valuePollTimer = new DispatcherTimer(DispatcherPriority.Background, _dispatcher ?? Dispatcher.CurrentDispatcher)
            {
                Interval = TimeSpan.FromMilliseconds(500)
            };
            _valuePollTimer.Tick += (_, _) => RefreshComponentValues();
            _valuePollTimer.Start();
            RefreshComponentValues();
        }
    }

    public ObservableCollection<StationCardViewModel> Stations { get; }
    public ObservableCollection<CockpitAlarmItemViewModel> TopAlarms { get; }

    public string EquipmentName
    {
        get => _equipmentName;
        private set => SetProperty(ref _equipmentName, value);
    }

    public EquipmentState EquipmentState
    {
        get => _equipmentState;
        // Dependent outputs are refreshed only when SetProperty reports a change: the localized
        // text, the safety-loop flag and recipe-switch availability.
        private set
        {
            if (SetProperty(ref _equipmentState, value))
            {
                OnPropertyChanged(nameof(EquipmentStateText));
                UpdateSafetyLoop();
                NotifyRecipeSwitchable();
            }
        }
    }

    /// <summary>
    /// The localization key is built from the enum name, e.g. Controls.EquipmentState.Idle, and the
    /// raw enum name is used if the key has no translation.
    /// </summary>
    public string EquipmentStateText => Loc.T($"Controls.EquipmentState.{_equipmentState}", _equipmentState.ToString());

    public string RunTimeText
    {
        get => _runTimeText;
        private set => SetProperty(ref _runTimeText, value);
    }

    public int ActiveAlarmCount
    {
        get => _activeAlarmCount;
        private set => SetProperty(ref _activeAlarmCount, value);
    }

    public string ActiveAlarmText
    {
        get => _activeAlarmText;
        private set => SetProperty(ref _activeAlarmText, value);
    }

    public bool HasActiveAlarms
    {
        get => _hasActiveAlarms;
        private set => SetProperty(ref _hasActiveAlarms, value);
    }

    public string SafetyLoopText
    {
        get => _safetyLoopText;
        private set => SetProperty(ref _safetyLoopText, value);
    }

    public bool SafetyLoopOk
    {
        get => _safetyLoopOk;
        private set => SetProperty(ref _safetyLoopOk, value);
    }

    public bool HasProductionRun
    {
        get => _hasProductionRun;
        private set => SetProperty(ref _hasProductionRun, value);
    }

    public string ProductionJobText
    {
        get => _productionJobText;
        private set => SetProperty(ref _productionJobText, value);
    }

    public string ProductionCorrelationText
    {
        get => _productionCorrelationText;
        private set => SetProperty(ref _productionCorrelationText, value);
    }

    public string ProductionActivationText
    {
        get => _productionActivationText;
        private set => SetProperty(ref _productionActivationText, value);
    }

    public string ProductionFlowRunText
    {
        get => _productionFlowRunText;
        private set => SetProperty(ref _productionFlowRunText, value);
    }

    public string ProductionProcessRunText
    {
        get => _productionProcessRunText;
        private set => SetProperty(ref _productionProcessRunText, value);
    }

    public string ProductionJobStatusText
    {
        get => _productionJobStatusText;
        private set => SetProperty(ref _productionJobStatusText, value);
    }

    public string ProductionMaterialStatusText
    {
        get => _productionMaterialStatusText;
        private set => SetProperty(ref _productionMaterialStatusText, value);
    }

    public string ProductionRunReasonText
    {
        get => _productionRunReasonText;
        private set => SetProperty(ref _productionRunReasonText, value);
    }

    /// <summary>
    /// Marshals to the UI thread when called off it. Unlike the runtime and alarm paths, this does
    /// not check _isActive, so production-run updates still apply while the page is inactive.
    /// </summary>
    private void OnProductionRunChanged(object? sender, ProductionRunProjection projection)
    {
        if (_disposed)
        {
            return;
        }

        if (_dispatcher != null && !_dispatcher.CheckAccess())
        {
            _dispatcher.BeginInvoke(new Action(() => ApplyProductionRun(projection)));
            return;
        }

        ApplyProductionRun(projection);
    }

    /// <summary>
    /// Maps one projection onto the display properties; the three run IDs are shortened by ShortId.
    /// </summary>
    private void ApplyProductionRun(ProductionRunProjection projection)
    {
        HasProductionRun = true;
        ProductionJobText = projection.Industry + " · " + projection.JobId;
        ProductionCorrelationText = projection.CorrelationId;
        ProductionActivationText = ShortId(projection.ActivationId);
        ProductionFlowRunText = ShortId(projection.FlowRunId);
        ProductionProcessRunText = ShortId(projection.ProcessRunId);
        ProductionJobStatusText = projection.JobStatus;
        ProductionMaterialStatusText = projection.MaterialStatus;
        // A blank Reason falls back to ReasonCode, and a null code shows as empty text.
        ProductionRunReasonText = !string.IsNullOrWhiteSpace(projection.Reason)
            ? projection.Reason
            : projection.ReasonCode ?? string.Empty;
    }

    /// <summary>
    /// Keeps the first group of the GUID's hyphenated form, e.g. one starting 3f2a9c10-… shows as
    /// 3f2a9c10. Null or Guid.Empty gives the placeholder.
    /// </summary>
    private static string ShortId(Guid? value)
    {
        return value.HasValue && value.Value != Guid.Empty
            ? value.Value.ToString("D")[..8]
            : ValuePlaceholder;
    }

    public string OeeValueText
    {
        get => _oeeValueText;
        private set => SetProperty(ref _oeeValueText, value);
    }

    public string OeeSplitText
    {
        get => _oeeSplitText;
        private set => SetProperty(ref _oeeSplitText, value);
    }

    public string ProductionTotalText
    {
        get => _productionTotalText;
        private set => SetProperty(ref _productionTotalText, value);
    }

    public string ProductionGoodText
    {
        get => _productionGoodText;
        private set => SetProperty(ref _productionGoodText, value);
    }

    public string ProductionDefectText
    {
        get => _productionDefectText;
        private set => SetProperty(ref _productionDefectText, value);
    }

    public string YieldText
    {
        get => _yieldText;
        private set => SetProperty(ref _yieldText, value);
    }

    public string UphText
    {
        get => _uphText;
        private set => SetProperty(ref _uphText, value);
    }

    public string AvgCycleText
    {
        get => _avgCycleText;
        private set => SetProperty(ref _avgCycleText, value);
    }

    public ObservableCollection<string> RecipeNames { get; }

    public bool HasRecipe => _host.Recipe != null;
    /// <summary>
    /// An unset or empty current recipe shows the localized "no recipe selected" text instead of a
    /// blank.
    /// </summary>
    public string CurrentRecipeName => string.IsNullOrEmpty(_currentRecipeName) ? Loc.T("Controls.EquipmentCockpit.RecipeNone", "(未选择配方)") : _currentRecipeName;

    public string? SelectedRecipeName
    {
        get => _selectedRecipeName;
        set
        {
            // A new selection can make switching possible or impossible, so the command's
            // availability is re-raised.
            if (SetProperty(ref _selectedRecipeName, value))
            {
                NotifyRecipeSwitchable();
            }
        }
    }

    /// <summary>
    /// All four conditions must hold. Example: Idle, current "A", selected "B" gives true;
    /// selecting "A" again, or any running state, gives false.
    /// </summary>
    public bool CanSwitchRecipe =>
        _host.Recipe != null
        && !string.IsNullOrEmpty(_selectedRecipeName)
        && !string.Equals(_selectedRecipeName, _currentRecipeName, StringComparison.Ordinal)
        && IsRecipeSwitchableState;

    /// <summary>
    /// Recipes may only be switched while the equipment is Stopped or Idle.
    /// </summary>
    private bool IsRecipeSwitchableState =>
        _equipmentState == EquipmentState.Stopped
        || _equipmentState == EquipmentState.Idle;

    public bool HasOee
    {
        get => _hasOee;
        private set => SetProperty(ref _hasOee, value);
    }

    public bool HasAlarmSource
    {
        get => _hasAlarmSource;
        private set => SetProperty(ref _hasAlarmSource, value);
    }

    /// <summary>
    /// Replaces all station cards from the equipment's current snapshot. If reading Current throws,
    /// the page shows as unloaded in the Idle state rather than failing.
    /// </summary>
    private void RebuildFromCurrent()
    {
        IEquipment? current;
        try
        {
            current = _host.Equipment.Current;
        }
        catch (Exception ex)
        {
            _host.Logger?.Warn("[EquipmentCockpit] 读取 IEquipmentService.Current 失败：" + ex.Message);
            current = null;
        }

        // Cards are disposed before being removed, so none is dropped while still holding its own
        // resources.
        DisposeStations();
        Stations.Clear();
        if (current == null)
        {
            EquipmentName = Loc.T("Controls.EquipmentCockpit.EquipmentNameUnloaded", "(未加载)");
            EquipmentState = EquipmentState.Idle;
            return;
        }

        EquipmentName = current.Name;
        EquipmentState = current.StateMachine.CurrentState;
        // Station cards are numbered from 1 in the snapshot's order.
        for (int i = 0; i < current.Stations.Count; i++)
        {
            Stations.Add(new StationCardViewModel(current.Stations[i], i + 1));
        }
    }

    private void OnRuntimeChanged(object? sender, EventArgs e)
    {
        if (_disposed)
        {
            return;
        }

        // Event-bus callbacks can arrive on any thread; this re-posts the work to the UI
        // dispatcher.
        if (_dispatcher != null && !_dispatcher.CheckAccess())
        {
            _dispatcher.BeginInvoke(new Action(HandleRuntimeChanged));
            return;
        }

        HandleRuntimeChanged();
    }

    /// <summary>
    /// Only the state is updated when the equipment's name and station IDs still match; any
    /// difference triggers a full rebuild. A failed read keeps the previous view, unlike
    /// RebuildFromCurrent, which resets it.
    /// </summary>
    private void HandleRuntimeChanged()
    {
        // While inactive, runtime changes are dropped; SetActive(true) calls this again to catch
        // up.
        if (_disposed || !_isActive)
        {
            return;
        }

        IEquipment? current;
        try
        {
            current = _host.Equipment.Current;
        }
        catch (Exception ex)
        {
            _host.Logger?.Debug("[EquipmentCockpit] 刷新时读取 Current 失败：" + ex.Message);
            return;
        }

        if (current == null)
        {
            return;
        }

        // The count comparison short-circuits before StationsMatch, which indexes both lists by
        // the incoming count and needs them to be the same length.
        if (!string.Equals(EquipmentName, current.Name, StringComparison.Ordinal)
            || Stations.Count != current.Stations.Count
            || !StationsMatch(current.Stations))
        {
            RebuildFromCurrent();
            return;
        }

        EquipmentState = current.StateMachine.CurrentState;
    }

    /// <summary>
    /// Compares station IDs position by position with ordinal comparison, so a reordering counts as
    /// a mismatch.
    /// </summary>
    private bool StationsMatch(IReadOnlyList<IStation> stations)
    {
        for (int i = 0; i < stations.Count; i++)
        {
            if (!string.Equals(Stations[i].Id, stations[i].Id, StringComparison.Ordinal))
            {
                return false;
            }
        }

        return true;
    }

    private void OnOeeChanged()
    {
        if (_disposed || !_isActive)
        {
            return;
        }

        if (_dispatcher != null && !_dispatcher.CheckAccess())
        {
            _dispatcher.BeginInvoke(new Action(RefreshOeeKpis));
            return;
        }

        RefreshOeeKpis();
    }

    /// <summary>
    /// Reads the counters into locals once, so the totals, UPH and average cycle shown all come
    /// from the same readings.
    /// </summary>
    private void RefreshOeeKpis()
    {
        if (_host.Oee == null)
        {
            return;
        }

        double runTimeSec = _host.Oee.RunTimeSec;
        double totalCount = _host.Oee.TotalCount;
        double goodCount = _host.Oee.GoodCount;
        double defectCount = _host.Oee.DefectCount;

        RunTimeText = FormatDuration(runTimeSec);
        OeeValueText = _host.Oee.OeeValue.ToString("F1");
        OeeSplitText = string.Format(Loc.T("Controls.EquipmentCockpit.OeeSplitFormat", "稼动 {0:F1} · 性能 {1:F1} · 质量 {2:F1}"),
            _host.Oee.Availability, _host.Oee.Performance, _host.Oee.Quality);
        ProductionTotalText = totalCount.ToString("N0");
        ProductionGoodText = goodCount.ToString("N0");
        ProductionDefectText = defectCount.ToString("N0");
        YieldText = _host.Oee.Quality.ToString("F2");
        // Pieces per hour is total divided by run hours: 1200 pieces in 1800 s gives 1200 / 0.5 =
        // 2400. Run times of one second or less show the placeholder instead of a huge or
        // undefined figure.
        UphText = runTimeSec > 1 ? (totalCount / (runTimeSec / 3600.0)).ToString("F0") : ValuePlaceholder;
        // Average cycle is run seconds per piece: 1800 s for 1200 pieces gives 1.5. With a zero
        // count the placeholder is shown.
        AvgCycleText = totalCount > 0 ? (runTimeSec / totalCount).ToString("F1") : ValuePlaceholder;
    }

    /// <summary>
    /// Hours come from TotalHours, so values past a day keep counting: 90061 s gives "25:01:01".
    /// Negative or NaN input shows as "00:00:00".
    /// </summary>
    private static string FormatDuration(double seconds)
    {
        if (seconds < 0 || double.IsNaN(seconds))
        {
            seconds = 0;
        }

        TimeSpan ts = TimeSpan.FromSeconds(seconds);
        return $"{(int)ts.TotalHours:D2}:{ts.Minutes:D2}:{ts.Seconds:D2}";
    }

    /// <summary>
    /// The loop counts as normal for every state except Aborted, which is also the state the
    /// emergency-stop confirmation describes.
    /// </summary>
    private void UpdateSafetyLoop()
    {
        bool ok = _equipmentState != EquipmentState.Aborted;
        SafetyLoopOk = ok;
        SafetyLoopText = ok
            ? Loc.T("Controls.EquipmentCockpit.SafetyLoopNormal", "正常")
            : Loc.T("Controls.EquipmentCockpit.SafetyLoopFault", "异常");
    }

    /// <summary>
    /// Fields are written directly and notifications raised afterwards, so CanSwitchRecipe is
    /// re-evaluated once. Setting the selection equal to the current recipe leaves switching
    /// disabled until the user picks another recipe. Failures are only logged, leaving the list as
    /// loaded so far.
    /// </summary>
    private async Task InitializeRecipesAsync()
    {
        try
        {
            RecipeNames.Clear();
            foreach (string name in await _host.Recipe!.GetRecipeNamesAsync())
            {
                RecipeNames.Add(name);
            }

            _currentRecipeName = _host.Recipe.CurrentRecipeName;
            _selectedRecipeName = _currentRecipeName;
            OnPropertyChanged(nameof(CurrentRecipeName));
            OnPropertyChanged(nameof(SelectedRecipeName));
            NotifyRecipeSwitchable();
        }
        catch (Exception ex)
        {
            _host.Logger?.Debug("[EquipmentCockpit] 初始化配方列表失败：" + ex.Message);
        }
    }

    private void OnRecipeChanged(string? newRecipeName)
    {
        if (_disposed)
        {
            return;
        }

        if (_dispatcher != null && !_dispatcher.CheckAccess())
        {
            _dispatcher.BeginInvoke(new Action(() => ApplyRecipeChanged(newRecipeName)));
            return;
        }

        ApplyRecipeChanged(newRecipeName);
    }

    /// <summary>
    /// Resets the selection to the newly active recipe, so the switch command is disabled again
    /// until a different recipe is chosen.
    /// </summary>
    private void ApplyRecipeChanged(string? newRecipeName)
    {
        _currentRecipeName = newRecipeName;
        _selectedRecipeName = newRecipeName;
        OnPropertyChanged(nameof(CurrentRecipeName));
        OnPropertyChanged(nameof(SelectedRecipeName));
        NotifyRecipeSwitchable();
    }

    /// <summary>
    /// Both the bindable flag and the generated command's CanExecute must be re-raised, or the
    /// button keeps a stale enabled state.
    /// </summary>
    private void NotifyRecipeSwitchable()
    {
        OnPropertyChanged(nameof(CanSwitchRecipe));
        SwitchRecipeCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// The generated SwitchRecipeCommand is enabled only while CanSwitchRecipe holds.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanSwitchRecipe))]
    private async Task SwitchRecipeAsync()
    {
        // Rechecked here because the command may run after the selection has changed.
        if (_host.Recipe == null || string.IsNullOrEmpty(_selectedRecipeName))
        {
            return;
        }

        // The target is captured before the await, so the toast names the recipe actually
        // requested even if the selection changes meanwhile.
        string target = _selectedRecipeName!;
        try
        {
            // Resuming on the captured context keeps the logger and toast calls on the UI thread.
            // A false result gives a warning toast, and an exception gives an error toast.
            if (await _host.Recipe.SwitchRecipeAsync(target).ConfigureAwait(true))
            {
                _host.Logger?.Info("[EquipmentCockpit] 已切换配方：" + target);
                _host.Toast?.Show(string.Format(Loc.T("Controls.EquipmentCockpit.RecipeSwitchedFormat", "已切换配方：{0}"), target), ToastLevel.Info, 3000);
            }
            else
            {
                _host.Toast?.Show(string.Format(Loc.T("Controls.EquipmentCockpit.RecipeSwitchFailedFormat", "切换配方失败：{0}"), target), ToastLevel.Warning, 3000);
            }
        }
        catch (Exception ex)
        {
            _host.Logger?.Error("[EquipmentCockpit] 切换配方失败：" + ex.Message, ex);
            _host.Toast?.Show(string.Format(Loc.T("Controls.EquipmentCockpit.RecipeSwitchFailedFormat", "切换配方失败：{0}"), target), ToastLevel.Error, 3000);
        }
    }

    private void OnAlarmEvent(Alarm _)
    {
        OnAlarmRefreshRequested();
    }

    private void OnAlarmChangedEvent(AlarmChangedEventArgs _)
    {
        OnAlarmRefreshRequested();
    }

    /// <summary>
    /// All three alarm events go through here; their payloads are ignored and the full active list
    /// is re-read.
    /// </summary>
    private void OnAlarmRefreshRequested()
    {
        if (_disposed || !_isActive)
        {
            return;
        }

        if (_dispatcher != null && !_dispatcher.CheckAccess())
        {
            _dispatcher.BeginInvoke(new Action(RefreshAlarms));
            return;
        }

        RefreshAlarms();
    }

    private void RefreshAlarms()
    {
        if (_disposed || !_isActive || _host.Alarm == null)
        {
            return;
        }

        try
        {
            var active = _host.Alarm.GetActiveAlarms().ToList();
            _alarmRefreshFailing = false;
            ActiveAlarmCount = active.Count;
            HasActiveAlarms = active.Count > 0;
            ActiveAlarmText = active.Count > 0
                ? string.Format(Loc.T("Controls.EquipmentCockpit.ActiveAlarmCountFormat", "{0} 条告警"), active.Count)
                : Loc.T("Controls.EquipmentCockpit.NoActiveAlarm", "无活动报警");

            // Top five alarms: highest Level first, then newest first within the same level.
            var newTop = active
                .OrderByDescending(a => (int)a.Level)
                .ThenByDescending(a => a.OccurredTime)
                .Take(5)
                .ToList();
            // When the same IDs appear in the same order, the existing items are updated in place,
            // so the bound list is not cleared and rebuilt on every 2 s tick.
            if (newTop.Count == TopAlarms.Count
                && newTop.Select((a, i) => string.Equals(a.AlarmId, TopAlarms[i].AlarmId, StringComparison.Ordinal)).All(b => b))
            {
                for (int i = 0; i < newTop.Count; i++)
                {
                    TopAlarms[i].Update(newTop[i]);
                }
            }
            else
            {
                TopAlarms.Clear();
                foreach (var alarm in newTop)
                {
                    TopAlarms.Add(new CockpitAlarmItemViewModel(alarm));
                }
            }
        }
        catch (Exception ex)
        {
            if (!_alarmRefreshFailing)
            {
                _alarmRefreshFailing = true;
                _host.Logger?.Debug("[EquipmentCockpit] 刷新 Top 报警失败：" + ex.Message);
            }
        }
    }

    /// <summary>
    /// Walks every component of every module of every station. One exception ends the rest of the
    /// pass, and the next tick starts over from the first station.
    /// </summary>
    private void RefreshComponentValues()
    {
        if (_disposed || !_isActive || _host.Variables == null)
        {
            return;
        }

        try
        {
            foreach (StationCardViewModel station in Stations)
            {
                foreach (ModuleSummaryViewModel module in station.Modules)
                {
                    foreach (PartResourceViewModel component in module.Components)
                    {
                        component.RefreshFromVariables(_host.Variables);
                    }
                }
            }

            _componentValueRefreshFailing = false;
        }
        catch (Exception ex)
        {
            if (!_componentValueRefreshFailing)
            {
                _componentValueRefreshFailing = true;
                _host.Logger?.Debug("[EquipmentCockpit] 刷新部件实时值失败：" + ex.Message);
            }
        }
    }

    /// <summary>
    /// Asks for confirmation when a dialog service exists; declining leaves the equipment
    /// untouched.
    /// </summary>
    [RelayCommand]
    private void EmergencyStop()
    {
        if (_host.MessageDialog == null)
        {
            _host.Logger?.Warn("[EquipmentCockpit] 急停二次确认对话框不可用，已直接执行");
            // 对话框服务缺失时的降级路径，必须仍能执行急停
            DispatchEmergencyStop();
            return;
        }

        if (!_host.MessageDialog.ShowConfirm(
            Loc.T("Controls.EquipmentCockpit.EmergencyStopConfirmMessage", "确认执行急停？整机将立即进入 Aborted 状态。"),
            Loc.T("Controls.EquipmentCockpit.EmergencyStopConfirmTitle", "急停确认")))
        {
            return;
        }

        DispatchEmergencyStop();
    }

    /// <summary>
    /// Success is logged as an event, written to the operation log and confirmed with a warning
    /// toast. A failure is logged with its exception and shown as an error toast instead of being
    /// thrown.
    /// </summary>
    private void DispatchEmergencyStop()
    {
        try
        {
            _host.Equipment.ReportEmergencyStop();
            LogEvent.Warn(_host.Logger, "Equipment.EStop.Triggered");
            _host.OperationLogger.WriteEvent("Equipment.EStop.Triggered");
            _host.Toast?.Show(Loc.T("Controls.EquipmentCockpit.EmergencyStopExecuted", "已执行急停"), ToastLevel.Warning, 3000);
        }
        catch (Exception ex)
        {
            LogEvent.Error(_host.Logger, "Equipment.EStop.Failed", ex, ("error", ex.Message));
            _host.Toast?.Show(string.Format(Loc.T("Controls.EquipmentCockpit.EmergencyStopFailedFormat", "急停失败：{0}"), ex.Message), ToastLevel.Error, 3000);
        }
    }

    /// <summary>
    /// Any failure, including a missing coordinator or an unsuccessful result, ends in the same
    /// catch block, which logs it and shows an error toast.
    /// </summary>
    [RelayCommand]
    [NoPermission("设备主页 Reset 复用当前设备服务的内部复位流程，权限收口后续由统一设备控制权限接管。")]
    private async Task ResetAsync()
    {
        try
        {
            // 统一经状态 Flow 协调器复位，不直接调用设备服务复位。
            if (_host.FlowOrchestration == null)
            {
                throw new InvalidOperationException(
                    "状态 Flow 协调器未装配，禁止绕过活动绑定快照直接复位。");
            }

            // Passes CancellationToken.None, so a reset cannot be cancelled from this page once
            // started.
            FlowBatchResult result = await _host.FlowOrchestration.ResetProductionAsync(CancellationToken.None)
                .ConfigureAwait(true);
            if (!result.Success)
            {
                // Uses the result's Error, or its Message when Error is null.
                throw new InvalidOperationException(result.Error ?? result.Message);
            }

            LogEvent.Info(_host.Logger, "Equipment.Reset.Triggered");
            _host.OperationLogger.WriteEvent("Equipment.Reset.Triggered");
            _host.Toast?.Show(Loc.T("Controls.EquipmentCockpit.ResetTriggered", "已触发 Reset"), ToastLevel.Info, 3000);
        }
        catch (Exception ex)
        {
            LogEvent.Error(_host.Logger, "Equipment.Reset.Failed", ex, ("error", ex.Message));
            _host.Toast?.Show(string.Format(Loc.T("Controls.EquipmentCockpit.ResetFailedFormat", "Reset 失败：{0}"), ex.Message), ToastLevel.Error, 3000);
        }
    }

    /// <summary>
    /// Deactivating only stops the timers; the event handlers check _isActive themselves.
    /// Reactivating restarts the timers and refreshes alarms, runtime state, OEE and component
    /// values at once, making up for updates skipped while inactive.
    /// </summary>
    public void SetActive(bool active)
    {
        if (_disposed)
        {
            return;
        }

        _isActive = active;
        if (active)
        {
            _alarmPollTimer?.Start();
            _valuePollTimer?.Start();
            RefreshAlarms();
            HandleRuntimeChanged();
            if (_host.Oee != null)
            {
                RefreshOeeKpis();
            }
            RefreshComponentValues();
        }
        else
        {
            _alarmPollTimer?.Stop();
            _valuePollTimer?.Stop();
        }
    }

    /// <summary>
    /// Only disposes the cards; callers clear the collection afterwards.
    /// </summary>
    private void DisposeStations()
    {
        foreach (StationCardViewModel station in Stations)
        {
            station.Dispose();
        }
    }

    /// <summary>
    /// Repeated calls do nothing after the first.
    /// </summary>
    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        // The flag is set first, so dispatcher callbacks already queued and late timer ticks
        // return early when they run.
        _disposed = true;
        _runtimeSubscription?.Dispose();
        _oeeSubscription?.Dispose();
        if (_host.Alarm != null)
        {
            _alarmTriggeredSubscription?.Dispose();
            _alarmClearedSubscription?.Dispose();
            _alarmChangedSubscription?.Dispose();
        }
        _recipeSubscription?.Dispose();
        if (_host.ProductionRuns != null)
        {
            // Detaches the plain .NET event, which the event-bus subscriptions above do not cover.
            _host.ProductionRuns.Changed -= OnProductionRunChanged;
        }
        _alarmPollTimer?.Stop();
        _valuePollTimer?.Stop();
        DisposeStations();
        Stations.Clear();
        TopAlarms.Clear();
    }
}
