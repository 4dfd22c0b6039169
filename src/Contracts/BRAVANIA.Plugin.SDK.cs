// Production-run contracts of the equipment platform; the using program hands in the source.
using System;

namespace BRAVANIA.Plugin.SDK;

public sealed class ProductionRunProjection
{
    public string Industry { get; init; } = string.Empty;
    public string JobId { get; init; } = string.Empty;
    public string CorrelationId { get; init; } = string.Empty;
    public string JobStatus { get; init; } = string.Empty;
    public string MaterialStatus { get; init; } = string.Empty;
    public Guid? ActivationId { get; init; }
    public Guid? FlowRunId { get; init; }
    public Guid? ProcessRunId { get; init; }
    public string? Reason { get; init; }
    public string? ReasonCode { get; init; }
}

public interface IProductionRunProjectionSource
{
    ProductionRunProjection? Current { get; }
    event EventHandler<ProductionRunProjection>? Changed;
}
