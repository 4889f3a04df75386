/*
 * Removes every CallSubReason linked to a call reason when CallReasonDeletingEto is published on
 * the local event bus, and is registered as a transient service.
 */
using System;
using System.Threading.Tasks;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EventBus;

namespace Melteria.Masterdata.CallCenter;

public class DeleteCallSubReasonsOnCallReasonDeletingHandler : ILocalEventHandler<CallReasonDeletingEto>, ITransientDependency
{
    private readonly IRepository<CallSubReason, Guid> _repository;

    public DeleteCallSubReasonsOnCallReasonDeletingHandler(IRepository<CallSubReason, Guid> repository)
    {
        _repository = repository;
    }

    public virtual async Task HandleEventAsync(CallReasonDeletingEto eventData)
    {
        // Loads all sub reasons whose CallReasonId matches the event id.
        var entities = await _repository.GetListAsync(x => x.CallReasonId == eventData.CallReasonId);

        // With no matches the method returns early and skips the delete call.
        if (entities.Count == 0)
        {
            return;
        }

        // autoSave saves the deletions immediately instead of waiting for the surrounding unit of
        // work.
        await _repository.DeleteManyAsync(entities, autoSave: true);
    }
}
