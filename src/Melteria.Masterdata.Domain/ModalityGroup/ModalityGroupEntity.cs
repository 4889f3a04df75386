/*
 * Defines a modality group aggregate that holds only a name and is created with a caller-supplied
 * id, plus a manager that adds nothing to MasterdataManager.
 */
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;

namespace Melteria.Masterdata.ModalityGroup;

public class ModalityGroupEntity : AggregateRoot<Guid>
{
    public string Name { get; private set; }

    private ModalityGroupEntity()
    {
    }

    public static ModalityGroupEntity Create(Guid id, string name) => new() { Id = id, Name = name };
}

public class ModalityGroupManager(IRepository<ModalityGroupEntity, Guid> repository) : MasterdataManager<ModalityGroupEntity>(repository);
