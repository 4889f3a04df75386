/*
 * Maps coverage plans with owned single values, three owned plan references stored as JSON, and
 * three owned collections in their own tables.
 */
using Melteria.Masterdata.CoveragePlan;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Melteria.Masterdata.EntityFrameworkCore.CoveragePlan;

public class CoveragePlanConfiguration : IEntityTypeConfiguration<CoveragePlanEntity>
{
    public void Configure(EntityTypeBuilder<CoveragePlanEntity> builder)
    {
        builder.ToTable("CoveragePlans");
        builder.OwnsOne(c => c.ProviderCategory);
        // Makes ProviderCategory required, so the owned value must be present for a coverage plan.
        builder.Navigation(c => c.ProviderCategory).IsRequired();
        builder.OwnsOne(c => c.InsuranceProvider);
        builder.OwnsOne(c => c.Currency);
        builder.OwnsOne(c => c.PriceApprovalTemplate);
        // ToJson stores the owned plan and its ServiceGroups collection together in one JSON
        // column instead of separate columns or tables.
        builder.OwnsOne(c => c.ParentCoveragePlan, o => o.ToJson().OwnsMany(p => p.ServiceGroups));
        builder.OwnsOne(c => c.ComplementaryCoveragePlan, o => o.ToJson().OwnsMany(p => p.ServiceGroups));
        builder.OwnsOne(c => c.LastComplementaryCoveragePlan, o => o.ToJson().OwnsMany(p => p.ServiceGroups));
        builder.OwnsMany(c => c.AllowedBranches, o => o.ToTable("CoveragePlanBranches"));
        builder.OwnsMany(c => c.Documents, o => o.ToTable("CoveragePlanDocuments"));
        builder.OwnsMany(c => c.Logs, o => o.ToTable("CoveragePlanLogs"));
    }
}
