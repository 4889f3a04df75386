/*
 * Maps the provider aggregate and its log rows to EF Core tables. Address and contract file are
 * owned values stored in the Providers row, and four owned collections go into JSON columns. Extra
 * inputs and their drop-down options get their own tables keyed to their owner. Logs are a
 * separate entity linked by ProviderId, and ExtraProperties round-trip through a jsonb column.
 */
using System.Text.Json;
using Melteria.Masterdata.Provider;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Volo.Abp.Data;

namespace Melteria.Masterdata.EntityFrameworkCore.Provider;

public class ProviderConfiguration : IEntityTypeConfiguration<ProviderEntity>
{
    public void Configure(EntityTypeBuilder<ProviderEntity> builder)
    {
        builder.ToTable("Providers");
        builder.OwnsOne(p => p.Address);
        builder.Navigation(p => p.Address).IsRequired();
        builder.OwnsOne(p => p.ContractFile);
        builder.OwnsMany(p => p.AdditionalInfo, o => o.ToJson());
        builder.OwnsMany(p => p.ResponsibleSales, o => o.ToJson());
        builder.OwnsMany(p => p.Documents, o => o.ToJson());
        builder.OwnsMany(p => p.BranchPortalData, o =>
        {
            o.ToJson();
            // PortalData stays inside each branch entry's JSON, since owned types nested under a
            // JSON-mapped owner are stored in the same document.
            o.OwnsMany(b => b.PortalData);
        });
        builder.OwnsMany(p => p.ExtraInputs, o =>
        {
            o.ToTable("ProviderExtraInputs");
            o.WithOwner().HasForeignKey(e => e.ProviderId);
            o.HasKey(e => e.Id);
            o.OwnsMany(e => e.DDLOptions, d =>
            {
                d.ToTable("ProviderExtraInputDDLOptions");
                d.WithOwner().HasForeignKey(x => x.ProviderExtraInputId);
                d.HasKey(x => x.Id);
            });
        });
        builder.HasMany(p => p.Logs).WithOne().HasForeignKey(l => l.ProviderId);
        // The comparer compares, hashes and snapshots the dictionary by its JSON text, so edits
        // inside the dictionary are detected, not only a replaced reference; the snapshot is a
        // deep copy made by serializing and deserializing.
        builder.Property(p => p.ExtraProperties).HasColumnType("jsonb").HasConversion(
            d => JsonSerializer.Serialize(d, (JsonSerializerOptions)null),
            s => JsonSerializer.Deserialize<ExtraPropertyDictionary>(s, (JsonSerializerOptions)null),
            new ValueComparer<ExtraPropertyDictionary>(
                (a, b) => JsonSerializer.Serialize(a, (JsonSerializerOptions)null) == JsonSerializer.Serialize(b, (JsonSerializerOptions)null),
                d => JsonSerializer.Serialize(d, (JsonSerializerOptions)null).GetHashCode(),
                d => JsonSerializer.Deserialize<ExtraPropertyDictionary>(JsonSerializer.Serialize(d, (JsonSerializerOptions)null), (JsonSerializerOptions)null)));
    }
}

public class ProviderLogConfiguration : IEntityTypeConfiguration<ProviderLogValueObject>
{
    public void Configure(EntityTypeBuilder<ProviderLogValueObject> builder)
    {
        builder.ToTable("ProviderLogs");
        // A long shadow property named Id is the key, so log rows have a primary key the class
        // does not expose.
        builder.Property<long>("Id");
        builder.HasKey("Id");
    }
}
