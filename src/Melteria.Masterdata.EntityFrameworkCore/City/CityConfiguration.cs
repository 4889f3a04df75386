/*
 * Maps cities to the Cities table, with the state and country values owned and stored in that same
 * table.
 */
using Melteria.Masterdata.City;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Melteria.Masterdata.EntityFrameworkCore.City;

public class CityConfiguration : IEntityTypeConfiguration<CityEntity>
{
    public void Configure(EntityTypeBuilder<CityEntity> builder)
    {
        builder.ToTable("Cities");
        builder.OwnsOne(e => e.State);
        builder.OwnsOne(e => e.Country);
    }
}
