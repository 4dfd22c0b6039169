// Flow models of the equipment platform.
namespace BRAVANIA.Flow.Models;

public sealed class FlowBatchResult
{
    public bool Success { get; init; }
    public string? Error { get; init; }
    public string Message { get; init; } = string.Empty;
}
