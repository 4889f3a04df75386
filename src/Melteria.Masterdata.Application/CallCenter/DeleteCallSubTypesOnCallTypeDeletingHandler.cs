/*
 * Deletes all call sub types whose CallTypeId matches a CallTypeDeletingEto, reacting to the event
 * that CallTypeAppService.DeleteAsync publishes before it removes the call type.
 */
using System;
using System.Threading.Tasks;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EventBus;

namespace Melteria.Masterdata.CallCenter
{
    public class DeleteCallSubTypesOnCallTypeDeletingHandler(
        IRepository<CallSubType, Guid> repository)
        : ILocalEventHandler<CallTypeDeletingEto>, ITransientDependency
    {
        private readonly IRepository<CallSubType, Guid> _repository = repository;

        public virtual async Task HandleEventAsync(CallTypeDeletingEto eventData)
        {
            var entities = await _repository.GetListAsync(x => x.CallTypeId == eventData.CallTypeId);
            // When no sub types match there is nothing to delete, so the delete call is skipped.
            if (entities.Count == 0)
            {
                return;
            }

            await _repository.DeleteManyAsync(entities, autoSave: true);
        }
    }
}
