/*
 * Maps modalities, modality services, groups and two schedule types to tables. A modality keeps
 * its Group, Room, Branch and modalityQuestionerValueObject as owned columns in its own row, and a
 * modality service embeds its Modality and Service the same way. The last three types only need a
 * table name, so they reuse TableConfiguration.
 */
using Melteria.Masterdata.Modality;
using Melteria.Masterdata.ModalityGroup;
using Melteria.Masterdata.ModalityPerformerSchedule;
using Melteria.Masterdata.ModalityProcedureSchedule;
using Melteria.Masterdata.ModalityService;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Melteria.Masterdata.EntityFrameworkCore.Modality;

public class ModalityConfiguration : IEntityTypeConfiguration<ModalityEntity>
{
    public void Configure(EntityTypeBuilder<ModalityEntity> builder)
    {
        builder.ToTable("Modalities");
        builder.OwnsOne(m => m.Group);
        builder.OwnsOne(m => m.Room);
        builder.OwnsOne(m => m.Branch);
        builder.OwnsOne(m => m.modalityQuestionerValueObject);
    }
}

public class ModalityServiceConfiguration : IEntityTypeConfiguration<ModalityServiceEntity>
{
    public void Configure(EntityTypeBuilder<ModalityServiceEntity> builder)
    {
        builder.ToTable("ModalityServices");
        builder.OwnsOne(s => s.Modality);
        builder.OwnsOne(s => s.Service);
    }
}

/// <summary>
/// The empty primary constructor gives a parameterless constructor, which the assembly scan in
/// MasterdataDbContext needs in order to create this class.
/// </summary>
public class ModalityGroupConfiguration() : TableConfiguration<ModalityGroupEntity>("ModalityGroups");

public class ModalityProcedureScheduleConfiguration() : TableConfiguration<ModalityProcedureScheduleEntity>("ModalityProcedureSchedules");

public class ModalityPerformerScheduleConfiguration() : TableConfiguration<ModalityPerformerScheduleEntity>("ModalityPerformerSchedules");
