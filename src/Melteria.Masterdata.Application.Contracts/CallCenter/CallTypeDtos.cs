/*
 * Call types and sub-types reuse the call-center base DTOs from the enclosing
 * Melteria.Masterdata.CallCenter namespace, which C# name lookup reaches from this nested
 * namespace without a using directive.
 */
using Melteria.Masterdata.PagedResultToSelectTwo;

namespace Melteria.Masterdata.CallCenter.Application.Contracts;

public class CallTypeDto : CallCenterDto;

public class CreateUpdateCallTypeDto : CreateUpdateCallCenterDto;

public class CallTypeGetListDto : CallCenterGetListDto;

public class CallSubTypeDto : CallCenterDto
{
    public Guid CallTypeId { get; set; }
    public string CallTypeText { get; set; }
}

public class CreateUpdateCallSubTypeDto : CreateUpdateCallCenterDto
{
    public Guid CallTypeId { get; set; }
}

/// <summary>
/// CallTypeId is nullable here but required in the create input, so list requests can omit it.
/// </summary>
public class CallSubTypeGetListDto : CallCenterGetListDto
{
    public Guid? CallTypeId { get; set; }
}

public interface ICallTypeAppService : ILookupAppService<CallTypeDto, CallTypeGetListDto, CreateUpdateCallTypeDto>
{
    Task<List<SelectTwoDto<Guid>>> GetCallTypesSelectTwoListAsync();
}

public interface ICallSubTypeAppService : ILookupAppService<CallSubTypeDto, CallSubTypeGetListDto, CreateUpdateCallSubTypeDto>
{
    Task<List<SelectTwoDto<Guid>>> GetCallSubTypesSelectTwoListAsync(Guid callTypeId);
}
