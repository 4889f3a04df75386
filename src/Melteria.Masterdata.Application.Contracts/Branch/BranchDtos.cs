/*
 * Branch contracts. BranchDto is the read shape and nests additional info, working times, default
 * coverage and responsible users. CreateUpdateBranchDto is the write shape and flattens those into
 * ids, coordinates and plain lists. The working-hours records pair a branch's hours with each
 * room's time slots, and WorkingHoursRangeDto is the one-day summary the branch service returns.
 * Read records compare by value, while the write classes are mutable for binding.
 */
using Melteria.Masterdata.AdditionalInfo;
using Melteria.Masterdata.Args.Shared;
using Melteria.Masterdata.Enums;

namespace Melteria.Masterdata.Branch;

/// <summary>
/// Positional record, so argument order is the contract, and reordering its parameters breaks every
/// caller that constructs it.
/// </summary>
public record BranchDto(Guid Id, string Code, string Name, string SecondaryLanguageName, string Description, bool IsActive, string Address,
    string IntegrationCode, GeoLocation MapsLocation, List<BranchAdditionalInfoDto> AdditionalInfo, List<string> PacsRouterRealIP,
    List<string> PacsRouterLocalIP, string PacsRouterAEtitle, BranchDefaultCoverageDto DefaultCoverage, List<BranchLocalUserDto> ResponsiblePersonal,
    List<BranchWorkingTimeDto> WorkingTimes);

public record BranchAdditionalInfoDto(Guid BranchId, string BranchCode, Guid AdditionalInfoTypeId, string AdditionalInfoTypeName,
    string AdditionalInfoValue, string ValidationRegex, ObligatorinessEnum Obligatoriness);

public record BranchWorkingTimeDto(Guid BranchId, string BranchCode, byte Day, string Start, string End);

public record BranchDefaultCoverageDto(Guid ProviderId, string ProviderCode, string ProviderName, Guid CoveragePlanId, string CoveragePlanCode,
    string CoveragePlanName);

public record BranchLocalUserDto(Guid UserId, string UserName);

public record BranchRoomWorkingHoursDto(Guid Id, string Code, string Name, bool IsActive, List<BranchWorkingHoursDto> BranchWorkingHours,
    List<RoomWorkingHoursDto> RoomWorkingHours);

public record BranchWorkingHoursDto(Guid BranchId, string BranchCode, byte Day, string Start, string End);

public record RoomWorkingHoursDto(Guid Id, string Code, string Name, bool IsActive, List<RoomTimeSlotDto> TimeSlots);

public record RoomTimeSlotDto(Guid RoomId, string RoomCode, byte Day, string Start, string End);

/// <summary>
/// Result of the branch service's one-day query; HasWorkingHours and Message travel alongside the
/// hour range, so a caller can check the flag before reading StartHour and EndHour.
/// </summary>
public class WorkingHoursRangeDto
{
    public Guid BranchId { get; set; }
    public byte CurrentDay { get; set; }
    public int StartHour { get; set; }
    public int EndHour { get; set; }
    public bool HasWorkingHours { get; set; }
    public string Message { get; set; }
}

public class BranchWorkingTimes
{
    public byte Day { get; set; }
    public string Start { get; set; }
    public string End { get; set; }

    /// <summary>
    /// The parameterless constructor lets deserializers and object initializers build an instance
    /// before setting its properties.
    /// </summary>
    public BranchWorkingTimes()
    {
    }

    /// <summary>
    /// The from and to arguments are stored in Start and End.
    /// </summary>
    public BranchWorkingTimes(byte day, string from, string to)
    {
        Day = day;
        Start = from;
        End = to;
    }
}

public class CreateUpdateBranchDto : CreateUpdateLookupDto
{
    public string Address { get; set; }
    public string IntegrationCode { get; set; }
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public List<string> PacsRouterRealIP { get; set; }
    public List<string> PacsRouterLocalIP { get; set; }
    public string PacsRouterAEtitle { get; set; }
    /// <summary>
    /// Defaults to an empty list, so it is non-null unless a caller assigns null; the other lists
    /// in this class have no initializer and start as null.
    /// </summary>
    public List<Guid> ResponsiblePersonal { get; set; } = [];
    public List<AdditionalInfoDtoForValueObject> AdditionalInfo { get; set; }
    public List<BranchWorkingTimes> WorkingTimes { get; set; }
    public Guid? DefaultProviderId { get; set; }
    public Guid? DefaultCoveragePlanId { get; set; }
}

public class BranchGetListDto : LookupGetListDto
{
    public string Address { get; set; }
    public string PacsRouterRealIP { get; set; }
    public string PacsRouterLocalIP { get; set; }
    public string PacsRouterAEtitle { get; set; }
    public string ResponsiblePersonal { get; set; }
    public List<Guid> UserIds { get; set; }
}
