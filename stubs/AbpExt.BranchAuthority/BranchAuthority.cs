// Stand-in for the AbpExt.BranchAuthority module: it remembers the branches it learns from the authority branch events
// and answers a user with the active ones (no per-user assignment is held here).
using System.Collections.Concurrent;
using AbpExt.BranchAuthority.Abstractions;
using Volo.Abp.DependencyInjection;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.Modularity;

namespace AbpExt.BranchAuthority
{
    public class AbpExtBranchAuthorityModule : AbpModule;

    public class BranchAuthorityStore : IBranchAuthorityStore, ISingletonDependency,
        IDistributedEventHandler<AuthorityBranchCreatedEto>, IDistributedEventHandler<AuthorityBranchUpdatedEto>
    {
        private readonly ConcurrentDictionary<Guid, (string Name, bool IsActive)> _branches = new();

        public Task<Dictionary<Guid, string>> GetUserAuthorityBranchConfigurationsAsync(Guid userId)
            => Task.FromResult(_branches.Where(b => b.Value.IsActive).ToDictionary(b => b.Key, b => b.Value.Name));

        public Task HandleEventAsync(AuthorityBranchCreatedEto eventData)
        {
            _branches[eventData.Id] = (eventData.Name, true);
            return Task.CompletedTask;
        }

        public Task HandleEventAsync(AuthorityBranchUpdatedEto eventData)
        {
            _branches[eventData.Id] = (eventData.Name, eventData.IsActive);
            return Task.CompletedTask;
        }
    }
}

namespace AbpExt.BranchAuthority.Abstractions
{
    public interface IBranchAuthorityStore
    {
        Task<Dictionary<Guid, string>> GetUserAuthorityBranchConfigurationsAsync(Guid userId);
    }

    public class AuthorityBranchCreatedEto
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public Guid? TenantId { get; set; }
    }

    public class AuthorityBranchUpdatedEto
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; }
        public Guid? TenantId { get; set; }
    }
}
