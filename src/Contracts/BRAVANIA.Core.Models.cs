// Alarm models of the equipment platform.
using System;

namespace BRAVANIA.Core.Models;

public sealed class Alarm
{
    public string AlarmId { get; init; } = string.Empty;
    public string Message { get; init; } = string.Empty;
    public AlarmLevel Level { get; init; }
    public DateTime OccurredTime { get; init; }
}

/// <summary>The numeric order is the severity: a later member is more severe.</summary>
public enum AlarmLevel
{
    Info,
    Warning,
    Error
}

public class AlarmChangedEventArgs : EventArgs
{
}
