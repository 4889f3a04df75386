/*
 * Maps price lists and price-list services to their tables. Each price list's log entries go to a
 * separate owned table, while a price-list service keeps its price list and service as owned
 * values in its own row.
 */
using Melteria.Masterdata.MainPriceList;
using Melteria.Masterdata.MainPriceListService;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Melteria.Masterdata.EntityFrameworkCore.MainPriceList;

public class MainPriceListConfiguration : IEntityTypeConfiguration<MainPriceListEntity>
{
    public void Configure(EntityTypeBuilder<MainPriceListEntity> builder)
    {
        builder.ToTable("MainPriceLists");
        builder.OwnsMany(e => e.MainPriceListLogs, b => b.ToTable("MainPriceListLogs"));
    }
}

public class MainPriceListServiceConfiguration : IEntityTypeConfiguration<MainPriceListServiceEntity>
{
    public void Configure(EntityTypeBuilder<MainPriceListServiceEntity> builder)
    {
        builder.ToTable("MainPriceListServices");
        // Owned single values share the owner's row, and EF Core prefixes their columns with the
        // navigation name, such as MainPriceList_.
        builder.OwnsOne(e => e.MainPriceList);
        builder.OwnsOne(e => e.Service);
    }
}
