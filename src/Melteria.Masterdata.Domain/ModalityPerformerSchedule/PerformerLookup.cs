/*
 * Builds dropdown options for performing physicians from the local user store, read without change
 * tracking.
 */
using Melteria.Masterdata.PagedResultToSelectTwo;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.DependencyInjection;

namespace Melteria.Masterdata.ModalityPerformerSchedule;

public interface IPerformerLookup
{
    Task<List<SelectTwoDto<Guid>>> GetPerformingPhysicianSelectTwoListAsync();
}

public class PerformerLookup(ILocalUserRepository repository) : IPerformerLookup, ITransientDependency
{
    public async Task<List<SelectTwoDto<Guid>>> GetPerformingPhysicianSelectTwoListAsync()
        => await (await repository.GetQueryableWithNoTrackingAsync())
            .Where(x => x.Roles.Contains("PerformingPhysician") && x.IsActive != false)
            .Select(x => new SelectTwoDto<Guid>(x.Id) { Text = x.Name + " " + x.Surname })
            .ToListAsync();
}
