using BRAVANIA.Core.Abstractions;
using BRAVANIA.Core.Events;
using BRAVANIA.Equipment.Abstractions;
using BRAVANIA.Flow.Abstractions;
using BRAVANIA.Plugin.SDK.Logging;
using BRAVANIA.Recipe.Abstractions;
using BRAVANIA.Variable.Abstractions;
using BRAVANIA.Plugin.SDK;

namespace BRAVANIA.UI.Controls.ViewModels;

/// <summary>
/// EQP Cockpit 공용 서비스 번들.
/// ViewModel 생성자에 개별 서비스를 나열하는 대신 이 객체로 전달한다.
/// </summary>
public sealed class EqpCockpitHost
{
    /// <summary>
    /// Required services use default! and are expected to be set by the creator; the bundle itself
    /// never checks them.
    /// </summary>
    public IEquipmentService Equipment { get; init; } = default!;
    public IFlowOrchestrationService FlowOrchestration { get; init; } = default!;
    public IMessageDialogService MessageDialog { get; init; } = default!;
    public IToastService Toast { get; init; } = default!;
    public ILogService Logger { get; init; } = default!;
    public IOperationLogger OperationLogger { get; init; } = default!;

    /// <summary>OEE 계산 서비스. 미제공 시 null.</summary>
    public IOeeService? Oee { get; init; }

    /// <summary>알람 서비스. 미제공 시 null.</summary>
    public IAlarmService? Alarm { get; init; }

    /// <summary>레시피 서비스. 미제공 시 null.</summary>
    public IRecipeService? Recipe { get; init; }

    /// <summary>공용 Variable 조회 서비스.</summary>
    public IVariableService? Variables { get; init; }

    /// <summary>이벤트 버스. 미제공 시 null.</summary>
    public ISDMEventBus? EventBus { get; init; }

    /// <summary>생산 Run projection 소스. 미제공 시 null.</summary>
    public IProductionRunProjectionSource? ProductionRuns { get; init; }
}
