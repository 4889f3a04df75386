/*
 * Maps rooms to tables and provides the room repository. A room keeps Branch in its own row, while
 * working times and performing physicians go to separate owned tables. EfCoreRoomRepository serves
 * IRoomRepository through ABP's generic EF Core repository with Guid keys.
 */
using Melteria.Masterdata.Room;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Volo.Abp.EntityFrameworkCore;

namespace Melteria.Masterdata.EntityFrameworkCore.Room;

public class RoomConfiguration : IEntityTypeConfiguration<RoomEntity>
{
    public void Configure(EntityTypeBuilder<RoomEntity> builder)
    {
        builder.ToTable("Rooms");
        builder.OwnsOne(r => r.Branch);
        builder.OwnsMany(r => r.WorkingTimes, o => o.ToTable("RoomWorkingTimes"));
        builder.OwnsMany(r => r.PerformingPhysicians, o => o.ToTable("RoomPerformingPhysicians"));
    }
}

public class EfCoreRoomRepository(IDbContextProvider<MasterdataDbContext> dbContextProvider)
    : EfCoreRepository<MasterdataDbContext, RoomEntity, Guid>(dbContextProvider), IRoomRepository;
