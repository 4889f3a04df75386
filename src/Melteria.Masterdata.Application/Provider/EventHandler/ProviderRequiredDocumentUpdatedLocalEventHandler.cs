/*
 * Reacts to a change in a provider's required documents by copying the event's suspend flags and
 * document list into CoveragePlanDocumentsArgs and asking CoveragePlanManager to update that
 * provider's coverage plans. A line is logged only on success; a failed result is neither logged
 * nor rethrown.
 */
namespace Melteria.Masterdata.Provider.EventHandler;

using Melteria.Masterdata.CoveragePlan;

public class ProviderRequiredDocumentUpdatedLocalEventHandler : LocalEventHandlerBase<ProviderRequiredDocumentUpdatedLocalEventHandler,ProviderRequiredDocumentUpdatedLocalEto>
{
    private CoveragePlanManager _coveragePlanManager => LazyServiceProvider.LazyGetRequiredService<CoveragePlanManager>();

    /// <summary>
    /// UnitOfWork runs the coverage plan update inside one ABP unit of work, so its changes are
    /// saved together when the method completes.
    /// </summary>
    [UnitOfWork]
    public override async Task ProcessEventAsync(ProviderRequiredDocumentUpdatedLocalEto eventData, string tenantName)
    {
        var updateArgs = new CoveragePlanDocumentsArgs
        {
            SuspendJobOrder = eventData.SuspendJobOrder,
            SuspendDeliveryProcess = eventData.SuspendDeliveryProcess,
            SuspendReportingProcess = eventData.SuspendReportingProcess,
            Documents = [.. eventData.Documents.Select(x => new DocumentArgs
            {
                Text = x.Text,
                Description = x.Description,
                Required = x.Required,
                Document = x.Document
            })]
        };
        
        var result = await _coveragePlanManager.UpdateCoveragePlanDocumentsAsync(eventData.ProviderId, updateArgs);
        if(result.IsSuccess)
        {
            Logger.LogInformation("Coverage Plan Documents Value Object Updated {service}", nameof(ProviderRequiredDocumentUpdatedLocalEventHandler));
        }
    }
    
    protected override Dictionary<string, string> GetScopeInformation(ProviderRequiredDocumentUpdatedLocalEto eventData)
    {
        var scope = base.GetScopeInformation(eventData);
        // Dictionary.Add throws if the base scope already holds TenantId or ProviderId, so the
        // base must not supply those keys.
        scope.Add("TenantId", eventData.TenantId.ToString());
        scope.Add("ProviderId", eventData.ProviderId.ToString());
        return scope;
    }
}
