/*
 * Composes the host from the application module, the EF Core module and
 * AbpExtBranchAuthorityModule. It then exposes the application services in the application
 * module's assembly as HTTP controllers and adds header authentication.
 */
using AbpExt.BranchAuthority;
using Melteria.Masterdata.EntityFrameworkCore;
using Volo.Abp.Modularity;

namespace Melteria.Masterdata;

[DependsOn(typeof(MasterdataApplicationModule), typeof(MasterdataEntityFrameworkCoreModule), typeof(AbpExtBranchAuthorityModule))]
public class MasterdataHttpApiHostModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        context.Services.AddConventionalControllers(typeof(MasterdataApplicationModule).Assembly);
        context.Services.AddHeaderAuthentication();
    }
}
