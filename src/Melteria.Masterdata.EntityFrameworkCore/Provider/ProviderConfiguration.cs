using Melteria.Masterdata.Provider;

namespace Melteria.Masterdata.EntityFrameworkCore.Provider;

public class ProviderConfiguration() : TableConfiguration<ProviderEntity>("Providers");
