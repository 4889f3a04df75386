/*
 * Models a branch as a lookup aggregate that owns lists of value objects: additional info, PACS
 * router real and local IPs, responsible users and working times, plus an optional default
 * coverage. Every list setter replaces the whole list instead of appending, so callers always pass
 * the complete new set. Create stamps the Id first and then runs Update, so value objects built
 * during creation carry the new branch's Id. The value objects are records holding the branch id
 * and code, so changing one means building a copy with `with`.
 */
using Melteria.Masterdata.Args.Branch;
using Melteria.Masterdata.Args.Shared;
using Melteria.Masterdata.Enums;

namespace Melteria.Masterdata.Branch;

public class BranchEntity : LookupEntity, IUpdatable<UpdateBranchArgs>
{
    public Guid? TenantId { get; private set; }
    public string Address { get; private set; }
    public string IntegrationCode { get; private set; }
    public string PacsRouterAEtitle { get; private set; }
    public GeoLocation MapsLocation { get; private set; }
    public BranchDefaultCoverageValueObject DefaultCoverage { get; private set; }
    public List<BranchAdditionalInfoValueObject> AdditionalInfo { get; private set; } = [];
    public List<BranchPacsRouterRealIPValueObject> PacsRouterRealIPs { get; private set; } = [];
    public List<BranchPacsRouterLocalIPValueObject> PacsRouterLocalIPs { get; private set; } = [];
    public List<BranchLocalUserValueObject> ResponsiblePersonals { get; private set; } = [];
    public List<BranchWorkingTimeValueObject> WorkingTimes { get; private set; } = [];

    private BranchEntity()
    {
    }

    /// <summary>
    /// Id is set before Update because Update builds the IP value objects from Id and Code; without
    /// it they would hold an empty Guid.
    /// </summary>
    public static BranchEntity Create(CreateBranchArgs args)
    {
        var branch = new BranchEntity { Id = args.Id };
        branch.Update(args);
        return branch;
    }

    /// <summary>
    /// The IP entries are built after base.Update, so they take the Code the base leaves on the
    /// entity. A null DefaultCoverage clears the coverage and a null IP list clears that list,
    /// since null is treated as empty; additional info, responsible users and working times stay as
    /// they were. Example: PacsRouterRealIP ["ip1"] with Code "B1" leaves exactly one entry (Id,
    /// "B1", "ip1").
    /// </summary>
    public void Update(UpdateBranchArgs args)
    {
        base.Update(args);
        Address = args.Address;
        IntegrationCode = args.IntegrationCode;
        PacsRouterAEtitle = args.PacsRouterAEtitle;
        MapsLocation = args.MapsLocation;
        DefaultCoverage = args.DefaultCoverage == null ? null : new BranchDefaultCoverageValueObject(
            args.DefaultCoverage.ProviderId, args.DefaultCoverage.ProviderCode, args.DefaultCoverage.ProviderName,
            args.DefaultCoverage.CoveragePlanId, args.DefaultCoverage.CoveragePlanCode, args.DefaultCoverage.CoveragePlanName);
        AddPacsRouterRealIPs((args.PacsRouterRealIP ?? []).Select(ip => BranchPacsRouterRealIPValueObject.Create(Id, Code, ip)).ToList());
        AddPacsRouterLocalIPs((args.PacsRouterLocalIP ?? []).Select(ip => BranchPacsRouterLocalIPValueObject.Create(Id, Code, ip)).ToList());
    }

    /// <summary>
    /// Replaces all existing additional info with the given list; an empty list removes it all.
    /// </summary>
    public void AddAdditionalInfo(List<BranchAdditionalInfoValueObject> additionalInfo) => Replace(AdditionalInfo, additionalInfo);

    public void AddPacsRouterRealIPs(List<BranchPacsRouterRealIPValueObject> ips) => Replace(PacsRouterRealIPs, ips);

    public void AddPacsRouterLocalIPs(List<BranchPacsRouterLocalIPValueObject> ips) => Replace(PacsRouterLocalIPs, ips);

    public void AddResponsiblePersonal(List<BranchLocalUserValueObject> users) => Replace(ResponsiblePersonals, users);

    public void RemoveAllResponsiblePersonal() => ResponsiblePersonals.Clear();

    /// <summary>
    /// ToList builds the renamed list before Replace clears the live one, so no entries are lost.
    /// Example: [(u1,"ann"),(u2,"bob")] renaming u2 to "rob" gives [(u1,"ann"),(u2,"rob")]; an
    /// unknown userId leaves every name as it was.
    /// </summary>
    public void RenameResponsiblePersonal(Guid userId, string userName)
        => AddResponsiblePersonal(ResponsiblePersonals.Select(u => u.UserId == userId ? u with { UserName = userName } : u).ToList());

    public void AddBranchWorkingTimes(List<BranchWorkingTimeValueObject> workingTimes) => Replace(WorkingTimes, workingTimes);

    public void RemoveBranchWorkingTimes() => WorkingTimes.Clear();

    public void SetDefaultCoverage(BranchDefaultCoverageValueObject defaultCoverage) => DefaultCoverage = defaultCoverage;

    /// <summary>
    /// Clears and refills in place, keeping the same list instance. Passing the target list itself
    /// as newItems leaves it empty, because it is cleared before the copy.
    /// </summary>
    private static void Replace<T>(List<T> items, List<T> newItems)
    {
        items.Clear();
        items.AddRange(newItems);
    }
}

/// <summary>
/// Each value object repeats the owning branch's id and code; as records they compare by value, so
/// entries with equal fields are equal.
/// </summary>
public record BranchWorkingTimeValueObject(Guid BranchId, string BranchCode, byte Day, TimeSpan Start, TimeSpan End)
{
    public static BranchWorkingTimeValueObject Create(Guid branchId, string branchCode, byte day, TimeSpan start, TimeSpan end)
        => new(branchId, branchCode, day, start, end);
}

public record BranchLocalUserValueObject(Guid BranchId, string BranchCode, Guid UserId, string UserName)
{
    public static BranchLocalUserValueObject Create(Guid branchId, string branchCode, Guid userId, string userName)
        => new(branchId, branchCode, userId, userName);
}

public record BranchPacsRouterLocalIPValueObject(Guid BranchId, string BranchCode, string PacsRouterLocalIP)
{
    public static BranchPacsRouterLocalIPValueObject Create(Guid branchId, string branchCode, string ip) => new(branchId, branchCode, ip);
}

public record BranchPacsRouterRealIPValueObject(Guid BranchId, string BranchCode, string PacsRouterRealIP)
{
    public static BranchPacsRouterRealIPValueObject Create(Guid branchId, string branchCode, string ip) => new(branchId, branchCode, ip);
}

public record BranchDefaultCoverageValueObject(Guid ProviderId, string ProviderCode, string ProviderName,
    Guid CoveragePlanId, string CoveragePlanCode, string CoveragePlanName);

public record BranchAdditionalInfoValueObject(Guid BranchId, string BranchCode, Guid AdditionalInfoTypeId, string AdditionalInfoTypeName,
    string AdditionalInfoValue, string ValidationRegex, ObligatorinessEnum Obligatoriness);
