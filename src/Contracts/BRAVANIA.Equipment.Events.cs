// Equipment events of the equipment platform.
namespace BRAVANIA.Equipment.Events;

/// <summary>Published whenever the equipment's runtime (state, stations) changes.</summary>
public sealed class EqpRuntimeChangedEvent
{
}
