/*
 * Maps services to the Services table. Classification and ServiceGroup become owned columns of the
 * same row, while BodyParts and AdditionalRequiredServices each get their own owned table.
 */
using Melteria.Masterdata.Service;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Melteria.Masterdata.EntityFrameworkCore.Service;

public class ServiceConfiguration : IEntityTypeConfiguration<ServiceEntity>
{
    public void Configure(EntityTypeBuilder<ServiceEntity> builder)
    {
        builder.ToTable("Services");
        builder.OwnsMany(e => e.BodyParts, b => b.ToTable("ServiceBodyParts"));
        builder.OwnsOne(e => e.Classification);
        builder.OwnsOne(e => e.ServiceGroup);
        builder.OwnsMany(e => e.AdditionalRequiredServices, b => b.ToTable("ServiceAdditionalRequiredServices"));
    }
}
