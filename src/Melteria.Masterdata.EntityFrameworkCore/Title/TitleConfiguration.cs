using Melteria.Masterdata.Title;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Melteria.Masterdata.EntityFrameworkCore.Title;

public class TitleConfiguration : IEntityTypeConfiguration<TitleEntity>
{
    public void Configure(EntityTypeBuilder<TitleEntity> builder) => builder.ToTable("Titles");
}
