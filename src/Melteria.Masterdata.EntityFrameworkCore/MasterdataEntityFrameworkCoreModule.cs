/*
 * Registers the masterdata DbContext with ABP on PostgreSQL through Npgsql, using the Default
 * entry of the ConnectionStrings section. DependsOn makes ABP configure the domain module first.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Modularity;

namespace Melteria.Masterdata.EntityFrameworkCore;

[DependsOn(typeof(MasterdataDomainModule))]
public class MasterdataEntityFrameworkCoreModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        var connectionString = context.Services.GetConfiguration().GetConnectionString("Default");
        context.Services.AddAbpDbContext<MasterdataDbContext>(options => options.UseNpgsql(connectionString));
    }
}
