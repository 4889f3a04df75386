/*
 * Maps branches to the Branches table and provides the branch repository. Single owned values are
 * stored alongside the branch, and each owned collection goes in its own table.
 */
using Melteria.Masterdata.Branch;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Volo.Abp.EntityFrameworkCore;

namespace Melteria.Masterdata.EntityFrameworkCore.Branch;

public class BranchConfiguration : IEntityTypeConfiguration<BranchEntity>
{
    public void Configure(EntityTypeBuilder<BranchEntity> builder)
    {
        builder.ToTable("Branches");
        // OwnsOne without ToTable keeps the owned value's columns in the Branches table.
        builder.OwnsOne(b => b.MapsLocation);
        builder.OwnsOne(b => b.DefaultCoverage);
        // Each OwnsMany collection gets a separate table whose rows belong to one branch.
        builder.OwnsMany(b => b.AdditionalInfo, o => o.ToTable("BranchAdditionalInfo"));
        builder.OwnsMany(b => b.PacsRouterRealIPs, o => o.ToTable("BranchPacsRouterRealIPs"));
        builder.OwnsMany(b => b.PacsRouterLocalIPs, o => o.ToTable("BranchPacsRouterLocalIPs"));
        builder.OwnsMany(b => b.ResponsiblePersonals, o => o.ToTable("BranchResponsiblePersonals"));
        builder.OwnsMany(b => b.WorkingTimes, o => o.ToTable("BranchWorkingTimes"));
    }
}

public class EfCoreBranchRepository(IDbContextProvider<MasterdataDbContext> dbContextProvider)
    : EfCoreRepository<MasterdataDbContext, BranchEntity, Guid>(dbContextProvider), IBranchRepository;
