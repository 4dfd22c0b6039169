// Flow orchestration contract of the equipment platform; the using program hands in the implementation.
using System.Threading;
using System.Threading.Tasks;
using BRAVANIA.Flow.Models;

namespace BRAVANIA.Flow.Abstractions;

public interface IFlowOrchestrationService
{
    Task<FlowBatchResult> ResetProductionAsync(CancellationToken cancellationToken);
}
