using System;
using System.Collections.Generic;
using System.Linq;
using BRAVANIA.Equipment.Abstractions;
using BRAVANIA.Equipment.States;
using BRAVANIA.UI.Foundation.Mvvm;

namespace BRAVANIA.UI.Controls.ViewModels;

/// <summary>
/// One station of the cockpit. State follows the station's state machine until the card is
/// disposed; the cockpit disposes cards before it drops them, so no handler outlives its card.
/// </summary>
public sealed class StationCardViewModel : ObservableObject, IDisposable
{
    private readonly IStateMachine _stateMachine;
    private EquipmentState _state;

    /// <param name="index">The 1-based number the cockpit shows for the station.</param>
    public StationCardViewModel(IStation station, int index)
    {
        Id = station.Id;
        Name = station.Name;
        Index = index;
        _stateMachine = station.StateMachine;
        _state = _stateMachine.CurrentState;
        Modules = station.Modules.Select(module => new ModuleSummaryViewModel(module, _state)).ToList();
        _stateMachine.StateChanged += OnStateChanged;
    }

    public string Id { get; }
    public string Name { get; }
    public int Index { get; }
    public IReadOnlyList<ModuleSummaryViewModel> Modules { get; }

    public EquipmentState State
    {
        get => _state;
        private set => SetProperty(ref _state, value);
    }

    private void OnStateChanged(object? sender, EventArgs e) => State = _stateMachine.CurrentState;

    public void Dispose() => _stateMachine.StateChanged -= OnStateChanged;
}
