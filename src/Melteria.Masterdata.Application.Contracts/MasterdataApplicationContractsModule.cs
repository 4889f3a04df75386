/*
 * Declares the ABP module for the masterdata application contracts, configuring nothing.
 */
using Volo.Abp.Modularity;

namespace Melteria.Masterdata;

public class MasterdataApplicationContractsModule : AbpModule;
