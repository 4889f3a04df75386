// Stand-in for the ABP Framework (Volo.Abp.Uow): a unit of work owns its DbContexts, saves on completion, then dispatches its events.
using Microsoft.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;
using Volo.Abp.Users;

namespace Volo.Abp.Uow
{
    /// <summary>
    /// Unlike ABP's attribute, which carries options such as whether the work is transactional or
    /// disabled, this stub's attribute has no properties.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class UnitOfWorkAttribute : Attribute;

    public interface IUnitOfWork : IDisposable
    {
        Task CompleteAsync(CancellationToken cancellationToken = default);
        DbContext GetOrCreateDbContext(Type dbContextType);
        void AddEvent(Func<Task> dispatch);
    }

    public interface IUnitOfWorkManager
    {
        IUnitOfWork? Current { get; }
        IUnitOfWork Begin(bool requiresNew = false);
    }

    public class UnitOfWorkManager(IServiceProvider serviceProvider) : IUnitOfWorkManager
    {
        private static readonly AsyncLocal<UnitOfWork?> CurrentUow = new();

        public IUnitOfWork? Current => CurrentUow.Value;

        public IUnitOfWork Begin(bool requiresNew = false)
        {
            var outer = CurrentUow.Value;
            if (outer != null && !requiresNew)
            {
                return new ChildUnitOfWork(outer);
            }
            var unitOfWork = new UnitOfWork(serviceProvider, () => CurrentUow.Value = outer);
            CurrentUow.Value = unitOfWork;
            return unitOfWork;
        }

        private sealed class ChildUnitOfWork(IUnitOfWork parent) : IUnitOfWork
        {
            public Task CompleteAsync(CancellationToken cancellationToken = default) => Task.CompletedTask;
            public DbContext GetOrCreateDbContext(Type dbContextType) => parent.GetOrCreateDbContext(dbContextType);
            public void AddEvent(Func<Task> dispatch) => parent.AddEvent(dispatch);
            public void Dispose()
            {
            }
        }
    }

    public class UnitOfWork(IServiceProvider serviceProvider, Action restoreOuter) : IUnitOfWork
    {
        private readonly Dictionary<Type, DbContext> _dbContexts = new();
        private readonly List<Func<Task>> _events = new();
        private bool _disposed;

        public DbContext GetOrCreateDbContext(Type dbContextType)
        {
            if (!_dbContexts.TryGetValue(dbContextType, out var dbContext))
            {
                dbContext = (DbContext)ActivatorUtilities.CreateInstance(serviceProvider, dbContextType);
                if (dbContext.GetType().GetProperty(nameof(AbpDbContext<DbContext>.CurrentUser)) is { } property)
                {
                    property.SetValue(dbContext, serviceProvider.GetService<ICurrentUser>());
                }
                _dbContexts[dbContextType] = dbContext;
            }
            return dbContext;
        }

        public void AddEvent(Func<Task> dispatch) => _events.Add(dispatch);

        /// <summary>
        /// Saves each context, then runs the queued events; unlike ABP's unit of work, this stub
        /// opens and commits no database transaction and has no rollback.
        /// </summary>
        public async Task CompleteAsync(CancellationToken cancellationToken = default)
        {
            foreach (var dbContext in _dbContexts.Values)
            {
                await dbContext.SaveChangesAsync(cancellationToken);
            }
            restoreOuter();
            while (_events.Count > 0)
            {
                var dispatch = _events[0];
                _events.RemoveAt(0);
                await dispatch();
            }
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            restoreOuter();
            foreach (var dbContext in _dbContexts.Values)
            {
                dbContext.Dispose();
            }
        }
    }
}
