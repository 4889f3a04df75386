/*
 * Maps states to the States table and stores Country as owned columns in each state's row.
 */
using Melteria.Masterdata.State;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Melteria.Masterdata.EntityFrameworkCore.State;

public class StateConfiguration : IEntityTypeConfiguration<StateEntity>
{
    public void Configure(EntityTypeBuilder<StateEntity> builder)
    {
        builder.ToTable("States");
        builder.OwnsOne(e => e.Country);
    }
}
