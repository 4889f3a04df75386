/*
 * Turns an added event's list of (type id, value) pairs into stored additional-info records for
 * one entity. ProcessEventAsync looks up each referenced additional-info type through the type
 * manager. It copies the type's name, its validation regex and the obligatoriness matching the
 * event's entity type into a create DTO. It then turns each DTO into an entity and hands the whole
 * batch to the info manager in one CreateManyAsync call. GetScopeInformation adds the tenant and
 * entity ids to the base logging scope.
 */
using Melteria.Masterdata.AdditionalInfoType;
using Melteria.Masterdata.Args.AdditionalInfo;
using Melteria.Masterdata.Dtos.AdditionalInfo;
using Melteria.Masterdata.Enums;
using Melteria.Masterdata.LocalEventArgs.AdditionalInfo;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.EventBus;
using Volo.Abp.Uow;

namespace Melteria.Masterdata.AdditionalInfo.EventHandlers
{
    public class AdditionalInfoValueObjectAddedLocalEventHandler : LocalEventHandlerBase<AdditionalInfoValueObjectAddedLocalEventHandler, AdditionalInfoValueObjectAddedLocalEto>
    {
        private AdditionalInfoManager _additionalInfoManager => LazyServiceProvider.LazyGetRequiredService<AdditionalInfoManager>();
        private AdditionalInfoTypeManager _additionalInfoTypeManager => LazyServiceProvider.LazyGetRequiredService<AdditionalInfoTypeManager>();
        public override async Task ProcessEventAsync(AdditionalInfoValueObjectAddedLocalEto eventData, string tenantName = null)
        {
            // Each pair's Item1 is the type id and Item2 the value. The async lambda yields tasks
            // lazily, and reading t.Result pulls them one at a time, so each type lookup starts
            // only after the previous one has finished. The first ToList forces every lookup
            // before any entity is built. An empty AdditionalInfo list produces an empty batch.
            var addInfoEntities = eventData.AdditionalInfo
                .Select(async x =>
                {
                    //Get additional Info Type properties 
                    var additionalInfoType = (await _additionalInfoTypeManager.GetAsync(x.Item1)).Value;
                    // Obligatoriness follows the event's entity type code: for example, "P" takes
                    // the type's PatientObligatoriness and "B" its BranchObligatoriness. A code
                    // outside the five listed gets default(ObligatorinessEnum).
                    CreateAdditionalInfoDto createDto = new()
                    {
                        AdditionalInfoValue = x.Item2,
                        EntityType = eventData.EntityType,
                        EntityTypeId = eventData.EntityId,
                        AdditionalInfoTypeId = x.Item1,
                        AdditionalInfoTypeName = additionalInfoType.Name,
                        ValidationRegex = additionalInfoType.ValidationRegex,
                        Obligatoriness = eventData.EntityType switch
                        {
                            "U" => additionalInfoType.UserObligatoriness,
                            "P" => additionalInfoType.PatientObligatoriness,
                            "B" => additionalInfoType.BranchObligatoriness,
                            "R" => additionalInfoType.RegisterationObligatoriness,
                            "I" => additionalInfoType.ProviderObligatoriness,
                            _ => default(ObligatorinessEnum)
                        }
                    };

                    return createDto;
                })
                    .Select(t => t.Result)
                    .ToList()
                    .Select(dto => AdditionalInfoEntity.Create(
                        new CreateAdditionalInfoArgs()
                        {
                            Id = default,
                            AdditionalInfoValue = dto.AdditionalInfoValue,
                            EntityType = dto.EntityType,
                            EntityTypeId = dto.EntityTypeId,
                            AdditionalInfoTypeId = dto.AdditionalInfoTypeId,
                            AdditionalInfoTypeName = dto.AdditionalInfoTypeName,
                            ValidationRegex = dto.ValidationRegex,
                            Obligatoriness = dto.Obligatoriness
                        }))
                    .ToList();

            // Entities are built with a default Id in their args and saved in one batch call, and
            // the returned value is discarded.
            _ = (await _additionalInfoManager.CreateManyAsync(addInfoEntities)).Value;
            Logger.LogInformation("Additional Info created Successfully, Service : {service}, Method : {method}", nameof(AdditionalInfoValueObjectAddedLocalEventHandler), nameof(HandleEventAsync));
        }
        /// <summary>
        /// Keys come from nameof, so the added scope entries are named TenantId and EntityId.
        /// </summary>
        protected override Dictionary<string, string> GetScopeInformation(AdditionalInfoValueObjectAddedLocalEto eventData)
        {
            var ScopeInfoDic = base.GetScopeInformation(eventData);
            ScopeInfoDic.Add(nameof(eventData.TenantId), eventData.TenantId.ToString());
            ScopeInfoDic.Add(nameof(eventData.EntityId), eventData.EntityId.ToString());
            return ScopeInfoDic;
        }
    }
}
