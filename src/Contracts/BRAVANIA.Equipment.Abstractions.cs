// Equipment, alarm and OEE contracts of the equipment platform; the using program hands in the implementations.
using System.Collections.Generic;
using BRAVANIA.Core.Models;
using BRAVANIA.Equipment.Parts;
using BRAVANIA.Equipment.States;

namespace BRAVANIA.Equipment.Abstractions;

public interface IEquipmentService
{
    IEquipment? Current { get; }
    void ReportEmergencyStop();
}

public interface IEquipment
{
    string Name { get; }
    IStateMachine StateMachine { get; }
    IReadOnlyList<IStation> Stations { get; }
}

public interface IStation
{
    string Id { get; }
    string Name { get; }
    IStateMachine StateMachine { get; }
    IReadOnlyList<IModule> Modules { get; }
}

public interface IModule
{
    string Name { get; }
    IReadOnlyList<PartReference> Parts { get; }
}

public interface IAlarmService
{
    IEnumerable<Alarm> GetActiveAlarms();
}

public interface IOeeService
{
    double RunTimeSec { get; }
    long TotalCount { get; }
    long GoodCount { get; }
    long DefectCount { get; }
    double OeeValue { get; }
    double Availability { get; }
    double Performance { get; }
    double Quality { get; }
}
