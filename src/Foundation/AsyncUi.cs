using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace BRAVANIA.UI.Foundation.Mvvm;

public static class AsyncUi
{
    /// <summary>
    /// Starts the operation without awaiting it; a failure, thrown at once or later, is observed
    /// and traced under the operation name, so none goes unobserved.
    /// </summary>
    public static void FireAndForget(Func<Task> operation, string operationName) =>
        _ = ObserveAsync(operation, operationName);

    private static async Task ObserveAsync(Func<Task> operation, string operationName)
    {
        try
        {
            await operation();
        }
        catch (Exception ex)
        {
            Trace.TraceError($"{operationName} failed: {ex}");
        }
    }
}
