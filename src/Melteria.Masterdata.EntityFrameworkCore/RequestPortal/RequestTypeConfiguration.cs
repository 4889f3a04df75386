/*
 * Maps RequestTypeHandlerEntity to RequestTypes and its requestHandlerValueObject collection to a
 * separate RequestTypeHandlers table of owned rows, which EF Core loads and saves with their
 * parent.
 */
using Melteria.Masterdata.RequestPortal;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Melteria.Masterdata.EntityFrameworkCore.RequestPortal;

public class RequestTypeConfiguration : IEntityTypeConfiguration<RequestTypeHandlerEntity>
{
    public void Configure(EntityTypeBuilder<RequestTypeHandlerEntity> builder)
    {
        builder.ToTable("RequestTypes");
        builder.OwnsMany(r => r.requestHandlerValueObject, o => o.ToTable("RequestTypeHandlers"));
    }
}
