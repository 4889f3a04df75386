using Melteria.Masterdata.CoveragePlan;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Melteria.Masterdata.EntityFrameworkCore.CoveragePlan;

public class CoveragePlanConfiguration : IEntityTypeConfiguration<CoveragePlanEntity>
{
    public void Configure(EntityTypeBuilder<CoveragePlanEntity> builder)
    {
        builder.ToTable("CoveragePlans");
        builder.OwnsOne(c => c.InsuranceProvider);
    }
}
