/*
 * Branch service contract: generic CRUD plus select lists, a batch fetch by ids and a one-day
 * working-hours lookup for a branch and chosen rooms.
 */
using Melteria.Masterdata.PagedResultToSelectTwo;
using Melteria.Shared.Common;

namespace Melteria.Masterdata.Branch;

public interface IBranchAppService : IMasterdataAppService<BranchDto, BranchGetListDto, CreateUpdateBranchDto>
{
    Task<ResultDto<List<SelectTwoDto<Guid>>>> GetBranchesSelectTwoListAsync();
    Task<ResultDto<List<SelectTwoDto<Guid>>>> GetUserBranchesSelectTwoListAsync();
    Task<ResultDto<List<BranchDto>>> GetListByIdsAsync(List<Guid> ids);
    Task<ResultDto<WorkingHoursRangeDto>> GetBranchAndRoomWorkingHoursForDayAsync(Guid branchId, List<Guid> roomIds);
}
