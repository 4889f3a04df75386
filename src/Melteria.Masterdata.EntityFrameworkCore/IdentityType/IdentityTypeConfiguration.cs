using Melteria.Masterdata.IdentityType;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Melteria.Masterdata.EntityFrameworkCore.IdentityType;

public class IdentityTypeConfiguration : IEntityTypeConfiguration<IdentityTypeEntity>
{
    public void Configure(EntityTypeBuilder<IdentityTypeEntity> builder) => builder.ToTable("IdentityTypes");
}
