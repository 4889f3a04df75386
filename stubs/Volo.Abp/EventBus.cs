// Stand-in for the ABP Framework (Volo.Abp.EventBus.*): in-process local and distributed event buses, entity synchronizer.
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EventBus;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.ObjectMapping;
using Volo.Abp.Uow;

namespace Volo.Abp.EventBus
{
    public interface ILocalEventHandler<in TEvent>
    {
        Task HandleEventAsync(TEvent eventData);
    }

    public class InProcessEventDispatcher(IServiceScopeFactory scopeFactory, IUnitOfWorkManager unitOfWorkManager)
    {
        public async Task PublishAsync<THandler>(bool onUnitOfWorkComplete, Func<THandler, Task> handle)
        {
            if (onUnitOfWorkComplete && unitOfWorkManager.Current is { } unitOfWork)
            {
                unitOfWork.AddEvent(() => TriggerHandlersAsync(handle));
                return;
            }
            await TriggerHandlersAsync(handle);
        }

        private async Task TriggerHandlersAsync<THandler>(Func<THandler, Task> handle)
        {
            List<Type> handlerTypes;
            using (var scope = scopeFactory.CreateScope())
            {
                handlerTypes = scope.ServiceProvider.GetServices<THandler>().Select(h => h!.GetType()).ToList();
            }
            foreach (var handlerType in handlerTypes)
            {
                using var scope = scopeFactory.CreateScope();
                using var unitOfWork = scope.ServiceProvider.GetRequiredService<IUnitOfWorkManager>().Begin(requiresNew: true);
                await handle((THandler)scope.ServiceProvider.GetRequiredService(handlerType));
                await unitOfWork.CompleteAsync();
            }
        }
    }
}

namespace Volo.Abp.EventBus.Local
{
    public interface ILocalEventBus
    {
        Task PublishAsync<TEvent>(TEvent eventData, bool onUnitOfWorkComplete = true) where TEvent : class;
    }

    public class LocalEventBus(InProcessEventDispatcher dispatcher) : ILocalEventBus
    {
        public Task PublishAsync<TEvent>(TEvent eventData, bool onUnitOfWorkComplete = true) where TEvent : class
            => dispatcher.PublishAsync<ILocalEventHandler<TEvent>>(onUnitOfWorkComplete, handler => handler.HandleEventAsync(eventData));
    }
}

namespace Volo.Abp.EventBus.Distributed
{
    public interface IDistributedEventHandler<in TEvent>
    {
        Task HandleEventAsync(TEvent eventData);
    }

    public interface IDistributedEventBus
    {
        Task PublishAsync<TEvent>(TEvent eventData, bool onUnitOfWorkComplete = true, bool useOutbox = true) where TEvent : class;
    }

    public class InProcessDistributedEventBus(InProcessEventDispatcher dispatcher, ILogger<InProcessDistributedEventBus> logger) : IDistributedEventBus
    {
        /// <summary>
        /// This stub ignores useOutbox, unlike ABP, where it sends the event through the outbox.
        /// The event is logged as JSON and handed to this process's own handlers.
        /// </summary>
        public Task PublishAsync<TEvent>(TEvent eventData, bool onUnitOfWorkComplete = true, bool useOutbox = true) where TEvent : class
        {
            logger.LogInformation("Distributed event published: {EventType} {EventData}", typeof(TEvent).FullName, JsonSerializer.Serialize(eventData));
            return dispatcher.PublishAsync<IDistributedEventHandler<TEvent>>(onUnitOfWorkComplete, handler => handler.HandleEventAsync(eventData));
        }
    }
}

namespace Volo.Abp.Domain.Entities.Events.Distributed
{
    public interface IEntityEto<TKey>
    {
        TKey Id { get; }
    }

    [Serializable]
    public class EntityCreatedEto<TEntityEto>(TEntityEto entity)
    {
        public TEntityEto Entity { get; set; } = entity;
    }

    [Serializable]
    public class EntityUpdatedEto<TEntityEto>(TEntityEto entity)
    {
        public TEntityEto Entity { get; set; } = entity;
    }

    [Serializable]
    public class EntityDeletedEto<TEntityEto>(TEntityEto entity)
    {
        public TEntityEto Entity { get; set; } = entity;
    }

    public abstract class EntitySynchronizer<TEntity, TKey, TSourceEntityEto>(IObjectMapper objectMapper, IRepository<TEntity, TKey> repository) :
        IDistributedEventHandler<EntityCreatedEto<TSourceEntityEto>>,
        IDistributedEventHandler<EntityUpdatedEto<TSourceEntityEto>>,
        IDistributedEventHandler<EntityDeletedEto<TSourceEntityEto>>
        where TEntity : class, IEntity<TKey>
        where TSourceEntityEto : IEntityEto<TKey>
    {
        protected IObjectMapper ObjectMapper { get; } = objectMapper;
        protected IRepository<TEntity, TKey> Repository { get; } = repository;

        public virtual Task HandleEventAsync(EntityCreatedEto<TSourceEntityEto> eventData) => CreateOrUpdateEntityAsync(eventData.Entity);

        public virtual Task HandleEventAsync(EntityUpdatedEto<TSourceEntityEto> eventData) => CreateOrUpdateEntityAsync(eventData.Entity);

        public virtual Task HandleEventAsync(EntityDeletedEto<TSourceEntityEto> eventData) => Repository.DeleteAsync(eventData.Entity.Id);

        protected virtual async Task CreateOrUpdateEntityAsync(TSourceEntityEto eto)
        {
            var localEntity = await Repository.FindAsync(eto.Id);
            if (localEntity == null)
            {
                await Repository.InsertAsync(await MapToEntityAsync(eto));
                return;
            }
            await MapToEntityAsync(eto, localEntity);
            await Repository.UpdateAsync(localEntity);
        }

        protected virtual Task<TEntity> MapToEntityAsync(TSourceEntityEto eto)
            => Task.FromResult(ObjectMapper.Map<TSourceEntityEto, TEntity>(eto));

        protected virtual Task MapToEntityAsync(TSourceEntityEto eto, TEntity localEntity)
        {
            ObjectMapper.Map(eto, localEntity);
            return Task.CompletedTask;
        }
    }
}
