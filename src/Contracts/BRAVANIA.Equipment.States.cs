// Equipment state contracts of the equipment platform; the using program hands in the state machines.
using System;

namespace BRAVANIA.Equipment.States;

public enum EquipmentState
{
    Idle,
    Running,
    Stopped,
    Aborted
}

public interface IStateMachine
{
    EquipmentState CurrentState { get; }
    event EventHandler? StateChanged;
}
