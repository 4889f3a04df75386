/*
 * Builds the EF Core model by running ABP's base setup first and then applying every non-abstract
 * configuration class with a parameterless constructor in this assembly.
 */
using Microsoft.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace Melteria.Masterdata.EntityFrameworkCore;

public class MasterdataDbContext(DbContextOptions<MasterdataDbContext> options) : AbpDbContext<MasterdataDbContext>(options)
{
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        base.OnModelCreating(modelBuilder);
        modelBuilder.ApplyConfigurationsFromAssembly(typeof(MasterdataDbContext).Assembly);
    }
}
