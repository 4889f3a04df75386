/*
 * Base for local event handlers. HandleEventAsync reads the current tenant name, opens a logging
 * scope built by GetScopeInformation, and runs the subclass's ProcessEventAsync. Any failure is
 * logged with handler and event type names, then rethrown so the event bus still sees it.
 */
using Volo.Abp.DependencyInjection;
using Volo.Abp.EventBus;
using Volo.Abp.MultiTenancy;

namespace Melteria.Masterdata;

public abstract class LocalEventHandlerBase<TEventHandler, TEvent> : ILocalEventHandler<TEvent>
{
    public IAbpLazyServiceProvider LazyServiceProvider { get; set; }

    protected ILogger<TEventHandler> Logger => LazyServiceProvider.LazyGetRequiredService<ILogger<TEventHandler>>();

    public abstract Task ProcessEventAsync(TEvent eventData, string tenantName);

    /// <summary>
    /// Empty by default; override it to attach event fields to log entries written inside the
    /// scope.
    /// </summary>
    protected virtual Dictionary<string, string> GetScopeInformation(TEvent eventData) => new();

    public async Task HandleEventAsync(TEvent eventData)
    {
        var tenantName = LazyServiceProvider.LazyGetRequiredService<ICurrentTenant>().Name;
        using (Logger.BeginScope(GetScopeInformation(eventData)))
        {
            try
            {
                await ProcessEventAsync(eventData, tenantName);
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, "{Handler} failed on {Event}", typeof(TEventHandler).Name, typeof(TEvent).Name);
                throw;
            }
        }
    }
}
