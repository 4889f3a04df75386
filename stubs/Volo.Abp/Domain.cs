// Stand-in for the ABP Framework (Volo.Abp.Domain.*, Volo.Abp.EntityFrameworkCore, Volo.Abp.Data): entities, repositories over EF Core.
using System.Globalization;
using System.Linq.Expressions;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EntityFrameworkCore;
using Volo.Abp.Uow;
using Volo.Abp.Users;

namespace Volo.Abp.Domain.Entities
{
    public interface IEntity<TKey>
    {
        TKey Id { get; }
    }

    public abstract class Entity<TKey> : IEntity<TKey>
    {
        public virtual TKey Id { get; protected set; }

        protected Entity()
        {
        }

        protected Entity(TKey id)
        {
            Id = id;
        }
    }

    /// <summary>
    /// Unlike ABP's AggregateRoot, this stub carries no extra properties, concurrency stamp or
    /// event lists; it only passes the key constructors through to Entity.
    /// </summary>
    public abstract class AggregateRoot<TKey> : Entity<TKey>
    {
        protected AggregateRoot()
        {
        }

        protected AggregateRoot(TKey id) : base(id)
        {
        }
    }

    public class EntityNotFoundException(Type entityType, object id)
        : AbpException($"There is no such an entity. Entity type: {entityType.FullName}, id: {id}")
    {
        public Type EntityType { get; } = entityType;
        public object Id { get; } = id;
    }
}

namespace Volo.Abp.Domain.Services
{
    public abstract class DomainService;
}

namespace Volo.Abp.Domain.Repositories
{
    public interface IRepository<TEntity, TKey> where TEntity : class, IEntity<TKey>
    {
        Task<TEntity> GetAsync(TKey id);
        Task<TEntity?> FindAsync(TKey id);
        Task<IQueryable<TEntity>> GetQueryableAsync();
        Task<List<TEntity>> GetListAsync();
        Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> predicate);
        Task<TEntity> InsertAsync(TEntity entity, bool autoSave = false);
        Task<TEntity> UpdateAsync(TEntity entity, bool autoSave = false);
        Task DeleteAsync(TKey id, bool autoSave = false);
        Task DeleteManyAsync(IEnumerable<TEntity> entities, bool autoSave = false);
    }

    public static class RepositoryAsyncExtensions
    {
        public static async Task<bool> AnyAsync<TEntity, TKey>(this IRepository<TEntity, TKey> repository, Expression<Func<TEntity, bool>> predicate)
            where TEntity : class, IEntity<TKey>
            => await (await repository.GetQueryableAsync()).AnyAsync(predicate);

        public static async Task<TEntity[]> ToArrayAsync<TEntity, TKey>(this IRepository<TEntity, TKey> repository)
            where TEntity : class, IEntity<TKey>
            => await (await repository.GetQueryableAsync()).ToArrayAsync();
    }
}

namespace Volo.Abp.Data
{
    public class ExtraPropertyDictionary : Dictionary<string, object>;

    public interface IHasExtraProperties
    {
        ExtraPropertyDictionary ExtraProperties { get; }
    }

    public static class HasExtraPropertiesExtensions
    {
        public static TProperty GetProperty<TProperty>(this IHasExtraProperties source, string name, TProperty defaultValue = default!)
            => source.ExtraProperties.TryGetValue(name, out var value) && value != null
                ? value is JsonElement json ? json.Deserialize<TProperty>()! : (TProperty)Convert.ChangeType(value, typeof(TProperty), CultureInfo.InvariantCulture)
                : defaultValue;
    }

    public class DataSeedContext;

    public interface IDataSeedContributor
    {
        Task SeedAsync(DataSeedContext context);
    }

    public interface IDataSeeder
    {
        Task SeedAsync();
    }

    public class DataSeeder(IServiceScopeFactory scopeFactory) : IDataSeeder
    {
        public async Task SeedAsync()
        {
            using var scope = scopeFactory.CreateScope();
            using var uow = scope.ServiceProvider.GetRequiredService<IUnitOfWorkManager>().Begin(requiresNew: true);
            foreach (var contributor in scope.ServiceProvider.GetServices<IDataSeedContributor>())
            {
                await contributor.SeedAsync(new DataSeedContext());
            }
            await uow.CompleteAsync();
        }
    }
}

namespace Volo.Abp.EntityFrameworkCore
{
    public abstract class AbpDbContext<TDbContext>(DbContextOptions<TDbContext> options) : DbContext(options)
        where TDbContext : DbContext
    {
        public ICurrentUser? CurrentUser { get; set; }

        /// <summary>
        /// This stub fills audit fields by property name alone, whatever interfaces the entity
        /// implements, while ABP fills them through its audit interfaces. It also does no soft
        /// delete: a deleted entry is removed from the table, whereas ABP turns the deletion of
        /// soft-delete entities into an update that flags them.
        /// </summary>
        public override Task<int> SaveChangesAsync(bool acceptAllChangesOnSuccess, CancellationToken cancellationToken = default)
        {
            foreach (var entry in ChangeTracker.Entries())
            {
                if (entry.State == EntityState.Added)
                {
                    SetIfDefault(entry, "CreationTime", DateTime.UtcNow);
                    SetIfDefault(entry, "CreatorId", CurrentUser?.Id);
                }
                else if (entry.State == EntityState.Modified)
                {
                    SetIfDefault(entry, "LastModificationTime", DateTime.UtcNow, overwrite: true);
                    SetIfDefault(entry, "LastModifierId", CurrentUser?.Id, overwrite: true);
                }
            }
            return base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);
        }

        private static void SetIfDefault(Microsoft.EntityFrameworkCore.ChangeTracking.EntityEntry entry, string name, object? value, bool overwrite = false)
        {
            var property = entry.Metadata.FindProperty(name);
            if (property == null || value == null)
            {
                return;
            }
            var current = entry.Property(name).CurrentValue;
            if (overwrite || current == null || current.Equals(default(DateTime)))
            {
                entry.Property(name).CurrentValue = value;
            }
        }
    }

    public interface IDbContextProvider<TDbContext> where TDbContext : DbContext
    {
        Task<TDbContext> GetDbContextAsync();
    }

    public class UnitOfWorkDbContextProvider<TDbContext>(IUnitOfWorkManager unitOfWorkManager) : IDbContextProvider<TDbContext>
        where TDbContext : DbContext
    {
        public Task<TDbContext> GetDbContextAsync()
        {
            var unitOfWork = unitOfWorkManager.Current
                ?? throw new AbpException("A DbContext can only be created inside a unit of work!");
            return Task.FromResult((TDbContext)unitOfWork.GetOrCreateDbContext(typeof(TDbContext)));
        }
    }

    public class EfCoreRepository<TDbContext, TEntity, TKey>(IDbContextProvider<TDbContext> dbContextProvider) : IRepository<TEntity, TKey>
        where TDbContext : DbContext
        where TEntity : class, IEntity<TKey>
    {
        protected Task<TDbContext> GetDbContextAsync() => dbContextProvider.GetDbContextAsync();

        protected async Task<DbSet<TEntity>> GetDbSetAsync() => (await GetDbContextAsync()).Set<TEntity>();

        public virtual async Task<IQueryable<TEntity>> GetQueryableAsync() => await GetDbSetAsync();

        /// <summary>
        /// This stub looks the entity up by key with no related data loaded, while ABP's FindAsync
        /// includes details by default.
        /// </summary>
        public async Task<TEntity?> FindAsync(TKey id) => await (await GetDbSetAsync()).FindAsync(id);

        public async Task<TEntity> GetAsync(TKey id)
            => await FindAsync(id) ?? throw new EntityNotFoundException(typeof(TEntity), id!);

        public async Task<List<TEntity>> GetListAsync() => await (await GetQueryableAsync()).ToListAsync();

        public async Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> predicate)
            => await (await GetQueryableAsync()).Where(predicate).ToListAsync();

        public async Task<TEntity> InsertAsync(TEntity entity, bool autoSave = false)
        {
            var dbContext = await GetDbContextAsync();
            dbContext.Add(entity);
            await SaveIfAsync(dbContext, autoSave);
            return entity;
        }

        public async Task<TEntity> UpdateAsync(TEntity entity, bool autoSave = false)
        {
            var dbContext = await GetDbContextAsync();
            if (dbContext.Entry(entity).State == EntityState.Detached)
            {
                dbContext.Update(entity);
            }
            await SaveIfAsync(dbContext, autoSave);
            return entity;
        }

        public async Task DeleteAsync(TKey id, bool autoSave = false)
        {
            var dbContext = await GetDbContextAsync();
            var entity = await FindAsync(id);
            if (entity != null)
            {
                dbContext.Remove(entity);
                await SaveIfAsync(dbContext, autoSave);
            }
        }

        public async Task DeleteManyAsync(IEnumerable<TEntity> entities, bool autoSave = false)
        {
            var dbContext = await GetDbContextAsync();
            dbContext.RemoveRange(entities);
            await SaveIfAsync(dbContext, autoSave);
        }

        private static async Task SaveIfAsync(DbContext dbContext, bool autoSave)
        {
            if (autoSave)
            {
                await dbContext.SaveChangesAsync();
            }
        }
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class AbpEfCoreServiceCollectionExtensions
    {
        /// <summary>
        /// Here every entity type that has a single-column key and implements the matching IEntity
        /// gets a default repository, whereas ABP adds default repositories only when the DbContext
        /// registration options ask for them. The DbContext is built once at registration, only to
        /// read its model.
        /// </summary>
        public static IServiceCollection AddAbpDbContext<TDbContext>(this IServiceCollection services, Action<DbContextOptionsBuilder<TDbContext>> optionsAction)
            where TDbContext : DbContext
        {
            var builder = new DbContextOptionsBuilder<TDbContext>();
            optionsAction(builder);
            services.AddSingleton(builder.Options);
            services.AddSingleton<DbContextOptions>(builder.Options);
            services.AddTransient<IDbContextProvider<TDbContext>, UnitOfWorkDbContextProvider<TDbContext>>();

            using var dbContext = (TDbContext)Activator.CreateInstance(typeof(TDbContext), builder.Options)!;
            foreach (var entityType in dbContext.Model.GetEntityTypes().Where(e => !e.IsOwned() && e.FindPrimaryKey()?.Properties.Count == 1))
            {
                var keyType = entityType.FindPrimaryKey()!.Properties[0].ClrType;
                if (entityType.ClrType.GetInterfaces().Contains(typeof(IEntity<>).MakeGenericType(keyType)))
                {
                    services.TryAddTransient(typeof(IRepository<,>).MakeGenericType(entityType.ClrType, keyType), typeof(EfCoreRepository<,,>).MakeGenericType(typeof(TDbContext), entityType.ClrType, keyType));
                }
            }

            foreach (var repositoryType in typeof(TDbContext).Assembly.GetTypes().Where(t => !t.IsAbstract && IsEfCoreRepository(t)))
            {
                foreach (var repositoryInterface in repositoryType.GetInterfaces())
                {
                    services.Replace(ServiceDescriptor.Transient(repositoryInterface, repositoryType));
                }
            }
            return services;
        }

        private static bool IsEfCoreRepository(Type type)
        {
            for (var baseType = type.BaseType; baseType != null; baseType = baseType.BaseType)
            {
                if (baseType.IsGenericType && baseType.GetGenericTypeDefinition() == typeof(EfCoreRepository<,,>))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
