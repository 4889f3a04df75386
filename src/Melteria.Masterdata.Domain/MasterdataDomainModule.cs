/*
 * ABP module for the masterdata domain; its one setting makes MasterdataResource the default
 * localization resource.
 */
using Melteria.Masterdata.Localization;
using Volo.Abp.Localization;
using Volo.Abp.Modularity;

namespace Melteria.Masterdata;

public class MasterdataDomainModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        Configure<AbpLocalizationOptions>(options => options.DefaultResourceType = typeof(MasterdataResource));
    }
}
