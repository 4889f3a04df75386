/*
 * Removes every additional-info record tied to the event's entity. ProcessEventAsync loads the
 * records matching EntityId through the manager's filtered query, materializes them and deletes
 * them in one DeleteManyAsync call. When nothing matches, it passes an empty list.
 * GetScopeInformation adds the tenant and entity ids to the base logging scope.
 */
using Melteria.Masterdata.LocalEventArgs.AdditionalInfo;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.EventBus;
using Volo.Abp.Uow;

namespace Melteria.Masterdata.AdditionalInfo.EventHandlers
{
    public class AdditionalInfoValueObjectDeletedLocalEventHandler : LocalEventHandlerBase<AdditionalInfoValueObjectDeletedLocalEventHandler, AdditionalInfoValueObjectDeletedLocalEto>
    {
        private AdditionalInfoManager _additionalInfoManager => LazyServiceProvider.LazyGetRequiredService<AdditionalInfoManager>();
        public override async Task ProcessEventAsync(AdditionalInfoValueObjectDeletedLocalEto eventData, string tenantName = null)
        {
            // ToList runs the query before deletion starts, so the delete works on a fixed
            // snapshot of the matches.
            var entities = (await _additionalInfoManager.CreateFilteredQueryAsync(eventData.EntityId)).Value.ToList();
            await _additionalInfoManager.DeleteManyAsync(entities);
        }
        protected override Dictionary<string, string> GetScopeInformation(AdditionalInfoValueObjectDeletedLocalEto eventData)
        {
            var ScopeInfoDic = base.GetScopeInformation(eventData);
            ScopeInfoDic.Add(nameof(eventData.TenantId), eventData.TenantId.ToString());
            ScopeInfoDic.Add(nameof(eventData.EntityId), eventData.EntityId.ToString());
            return ScopeInfoDic;
        }
    }
}
