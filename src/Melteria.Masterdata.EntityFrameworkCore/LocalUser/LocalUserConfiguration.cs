/*
 * Maps local users, with their logs in a separate table, and provides a repository that can hand
 * out untracked queries.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Volo.Abp.EntityFrameworkCore;

namespace Melteria.Masterdata.EntityFrameworkCore.LocalUser;

public class LocalUserConfiguration : IEntityTypeConfiguration<LocalUserEntity>
{
    public void Configure(EntityTypeBuilder<LocalUserEntity> builder)
    {
        builder.ToTable("LocalUsers");
        builder.OwnsMany(u => u.Logs, o => o.ToTable("LocalUserLogs"));
    }
}

public class EfCoreLocalUserRepository(IDbContextProvider<MasterdataDbContext> dbContextProvider)
    : EfCoreRepository<MasterdataDbContext, LocalUserEntity, Guid>(dbContextProvider), ILocalUserRepository
{
    /// <summary>
    /// With AsNoTracking, entities read through this query are not change-tracked, so edits to them
    /// are not saved by the context.
    /// </summary>
    public async Task<IQueryable<LocalUserEntity>> GetQueryableWithNoTrackingAsync() => (await GetQueryableAsync()).AsNoTracking();
}
