/*
 * Serves as the base for entities that only need a table name. Because it is abstract, the
 * assembly scan skips it and applies its concrete subclasses.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Melteria.Masterdata.EntityFrameworkCore;

public abstract class TableConfiguration<TEntity>(string table) : IEntityTypeConfiguration<TEntity>
    where TEntity : class
{
    public void Configure(EntityTypeBuilder<TEntity> builder) => builder.ToTable(table);
}
