// Event bus contract and events of the equipment platform; the using program hands in the bus.
using System;
using BRAVANIA.Core.Models;

namespace BRAVANIA.Core.Events;

public interface ISDMEventBus
{
    IDisposable Subscribe<TEvent>(Action<TEvent> handler);
}

public sealed class OeeDataChangedEvent
{
}

public sealed class AlarmTriggeredEvent
{
    public Alarm? Alarm { get; init; }
}

public sealed class AlarmClearedEvent
{
    public Alarm? Alarm { get; init; }
}

public sealed class AlarmChangedEvent
{
    public required AlarmChangedEventArgs Args { get; init; }
}
