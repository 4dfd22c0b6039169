// The using program's part: the few platform services the example window needs, each as small as it can be.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using BRAVANIA.Core.Abstractions;
using BRAVANIA.Core.Events;
using BRAVANIA.Equipment.Abstractions;
using BRAVANIA.Equipment.Events;
using BRAVANIA.Equipment.Parts;
using BRAVANIA.Equipment.States;
using BRAVANIA.Flow.Abstractions;
using BRAVANIA.Flow.Models;
using BRAVANIA.Plugin.SDK.Logging;
using BRAVANIA.Recipe.Abstractions;
using BRAVANIA.Recipe.Events;
using BRAVANIA.UI.Controls.Guides;
using BRAVANIA.UI.Controls.Patterns;

namespace BRAVANIA.UI.Controls.Example;

internal sealed class ExampleEventBus : ISDMEventBus
{
    private readonly List<Delegate> _handlers = new();

    public IDisposable Subscribe<TEvent>(Action<TEvent> handler)
    {
        _handlers.Add(handler);
        return new Subscription(() => _handlers.Remove(handler));
    }

    public void Publish<TEvent>(TEvent message)
    {
        foreach (var handler in _handlers.OfType<Action<TEvent>>().ToList()) handler(message);
    }

    private sealed class Subscription(Action dispose) : IDisposable
    {
        public void Dispose() => dispose();
    }
}

internal sealed record ExampleModule(string Name, IReadOnlyList<PartReference> Parts) : IModule;

internal sealed record ExampleStation(string Id, string Name, IStateMachine StateMachine, IReadOnlyList<IModule> Modules) : IStation;

/// <summary>One equipment whose station shares its state machine; every state change is announced on the bus.</summary>
internal sealed class ExampleEquipment : IEquipmentService, IEquipment, IStateMachine
{
    private readonly ExampleEventBus _bus;

    public ExampleEquipment(ExampleEventBus bus)
    {
        _bus = bus;
        Stations = new[]
        {
            new ExampleStation("ST1", "Reactor", this, new[]
            {
                new ExampleModule("Chamber", new[]
                {
                    new PartReference { Path = "ST1.Chamber.Heater", DisplayName = "Heater", Type = "Heater" },
                    new PartReference { Path = "ST1.Chamber.Susceptor", DisplayName = "Susceptor", Type = "Rotor" },
                }),
            }),
        };
    }

    public IEquipment? Current => this;
    public string Name => "MOCVD-01";
    public IStateMachine StateMachine => this;
    public IReadOnlyList<IStation> Stations { get; }
    public EquipmentState CurrentState { get; private set; } = EquipmentState.Idle;
    public event EventHandler? StateChanged;

    public void ReportEmergencyStop() => MoveTo(EquipmentState.Aborted);

    public void MoveTo(EquipmentState state)
    {
        CurrentState = state;
        StateChanged?.Invoke(this, EventArgs.Empty);
        _bus.Publish(new EqpRuntimeChangedEvent());
    }
}

internal sealed class ExampleFlow(ExampleEquipment equipment) : IFlowOrchestrationService
{
    public Task<FlowBatchResult> ResetProductionAsync(CancellationToken cancellationToken)
    {
        equipment.MoveTo(EquipmentState.Idle);
        return Task.FromResult(new FlowBatchResult { Success = true, Message = "Reset" });
    }
}

internal sealed class ExampleRecipes(ExampleEventBus bus) : IRecipeService
{
    public string? CurrentRecipeName { get; private set; } = "GaN-Buffer";

    public Task<IReadOnlyList<string>> GetRecipeNamesAsync() =>
        Task.FromResult<IReadOnlyList<string>>(new[] { "GaN-Buffer", "GaN-Cap" });

    public Task<bool> SwitchRecipeAsync(string recipeName)
    {
        CurrentRecipeName = recipeName;
        bus.Publish(new RecipeChangedEvent { RecipeName = recipeName });
        return Task.FromResult(true);
    }
}

internal sealed class MessageBoxDialog : IMessageDialogService
{
    public bool ShowConfirm(string message, string title) =>
        MessageBox.Show(message, title, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes;
}

/// <summary>Shows toasts in the window's status strip; a toast may come from a pool thread.</summary>
internal sealed class StripToast(StatusStrip strip) : IToastService
{
    public void Show(string message, ToastLevel level, int durationMs) => strip.Dispatcher.BeginInvoke(() =>
    {
        strip.Message = message;
        strip.State = level switch
        {
            ToastLevel.Warning => FeedbackStateKind.Warning,
            ToastLevel.Error => FeedbackStateKind.Error,
            _ => FeedbackStateKind.Info,
        };
    });
}

internal sealed class TraceLog : ILogService, IOperationLogger
{
    public void Debug(string message) => Trace.WriteLine(message, "Debug");
    public void Info(string message) => Trace.WriteLine(message, "Info");
    public void Warn(string message) => Trace.WriteLine(message, "Warn");
    public void Error(string message, Exception? exception) => Trace.WriteLine($"{message} {exception}", "Error");
    public void WriteEvent(string eventName) => Trace.WriteLine(eventName, "Operation");
}

/// <summary>Two steps: click the valve, then a plain closing step.</summary>
internal sealed class ExampleGuide : IGuideService
{
    private readonly GuideStep[] _steps =
    {
        new() { TargetKey = "Example.Valve", Title = "Toggle the valve", Description = "Click the MO valve.", ActionType = GuideActionType.ClickTarget, CanSkip = true },
        new() { Title = "Done", Description = "The cockpit on the right follows the equipment." },
    };

    public GuideSessionSnapshot Current { get; private set; } = new();
    public event EventHandler<GuideSessionChangedEventArgs>? SessionChanged;

    // The steps find their targets through the host's locator, so the root needs no keeping here.
    public void AttachRoot(FrameworkElement root) { }

    public void Start() => MoveTo(0);

    public void NotifyTargetAction(string key, GuideActionType actionType)
    {
        if (Current.Step?.TargetKey == key) CompleteCurrentStep();
    }

    public void MovePrevious() => MoveTo(Math.Max(0, Current.StepIndex - 1));
    public void SkipCurrentStep() => CompleteCurrentStep();
    public void Cancel() => Publish(new GuideSessionSnapshot { State = GuideRunState.Cancelled });

    public void CompleteCurrentStep()
    {
        if (Current.StepIndex + 1 < _steps.Length) MoveTo(Current.StepIndex + 1);
        else Publish(new GuideSessionSnapshot { State = GuideRunState.Completed });
    }

    private void MoveTo(int index) => Publish(new GuideSessionSnapshot
    {
        IsActive = true, Step = _steps[index], State = GuideRunState.Running, StepIndex = index, StepCount = _steps.Length,
    });

    private void Publish(GuideSessionSnapshot snapshot)
    {
        Current = snapshot;
        SessionChanged?.Invoke(this, new GuideSessionChangedEventArgs(snapshot));
    }
}
