using System;
using BRAVANIA.Core.Models;
using BRAVANIA.UI.Foundation.Mvvm;

namespace BRAVANIA.UI.Controls.ViewModels;

/// <summary>
/// One row of the cockpit's top alarms. AlarmId is fixed; <see cref="Update"/> copies a newer read
/// of the same alarm so the bound row changes in place.
/// </summary>
public sealed class CockpitAlarmItemViewModel : ObservableObject
{
    private AlarmLevel _level;
    private string _message = string.Empty;
    private DateTime _occurredTime;

    public CockpitAlarmItemViewModel(Alarm alarm)
    {
        AlarmId = alarm.AlarmId;
        Update(alarm);
    }

    public string AlarmId { get; }

    public AlarmLevel Level
    {
        get => _level;
        private set => SetProperty(ref _level, value);
    }

    public string Message
    {
        get => _message;
        private set => SetProperty(ref _message, value);
    }

    public DateTime OccurredTime
    {
        get => _occurredTime;
        private set => SetProperty(ref _occurredTime, value);
    }

    public void Update(Alarm alarm)
    {
        Level = alarm.Level;
        Message = alarm.Message;
        OccurredTime = alarm.OccurredTime;
    }
}
