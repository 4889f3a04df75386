/*
 * Maps regions to the Regions table and stores each region's City, State and Country as owned
 * columns in the region's own row.
 */
using Melteria.Masterdata.Region;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Melteria.Masterdata.EntityFrameworkCore.Region;

public class RegionConfiguration : IEntityTypeConfiguration<RegionEntity>
{
    public void Configure(EntityTypeBuilder<RegionEntity> builder)
    {
        builder.ToTable("Regions");
        builder.OwnsOne(e => e.City);
        builder.OwnsOne(e => e.State);
        builder.OwnsOne(e => e.Country);
    }
}
