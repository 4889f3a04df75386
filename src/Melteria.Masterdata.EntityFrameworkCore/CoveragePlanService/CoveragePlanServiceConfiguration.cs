/*
 * Maps coverage plan services to the CoveragePlanServices table, keeping the owned coverage plan,
 * service and main price list values in that same table.
 */
using Melteria.Masterdata.CoveragePlanService;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Melteria.Masterdata.EntityFrameworkCore.CoveragePlanService;

public class CoveragePlanServiceConfiguration : IEntityTypeConfiguration<CoveragePlanServiceEntity>
{
    public void Configure(EntityTypeBuilder<CoveragePlanServiceEntity> builder)
    {
        builder.ToTable("CoveragePlanServices");
        builder.OwnsOne(c => c.CoveragePlan);
        builder.OwnsOne(c => c.Service);
        builder.OwnsOne(c => c.MainPriceList);
    }
}
