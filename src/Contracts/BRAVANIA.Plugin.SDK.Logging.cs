// Logging contracts of the equipment platform; the using program hands in the implementations.
using System;
using System.Linq;

namespace BRAVANIA.Plugin.SDK.Logging;

public interface ILogService
{
    void Debug(string message);
    void Info(string message);
    void Warn(string message);
    void Error(string message, Exception? exception);
}

public interface IOperationLogger
{
    void WriteEvent(string eventName);
}

/// <summary>
/// Writes one structured line, <c>eventName key=value ...</c>, to the logger. A null logger writes
/// nothing, so callers never check it first.
/// </summary>
public static class LogEvent
{
    public static void Info(ILogService? logger, string eventName, params (string Key, object? Value)[] fields) =>
        logger?.Info(Format(eventName, fields));

    public static void Warn(ILogService? logger, string eventName, params (string Key, object? Value)[] fields) =>
        logger?.Warn(Format(eventName, fields));

    public static void Error(ILogService? logger, string eventName, Exception exception, params (string Key, object? Value)[] fields) =>
        logger?.Error(Format(eventName, fields), exception);

    private static string Format(string eventName, (string Key, object? Value)[] fields) =>
        string.Join(" ", fields.Select(field => $"{field.Key}={field.Value}").Prepend(eventName));
}
