using Melteria.Masterdata.Nationality;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Melteria.Masterdata.EntityFrameworkCore.Nationality;

public class NationalityConfiguration : IEntityTypeConfiguration<NationalityEntity>
{
    public void Configure(EntityTypeBuilder<NationalityEntity> builder) => builder.ToTable("Nationalities");
}
