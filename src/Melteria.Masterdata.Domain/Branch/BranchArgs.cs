/*
 * Inputs for creating, updating, filtering and enriching branches. Create args derive from update
 * args and only add the Id, so creation and update share one set of fields.
 */
using Melteria.Masterdata.Args.AdditionalInfo;
using Melteria.Masterdata.Args.Shared;

namespace Melteria.Masterdata.Args.Branch;

public class CreateBranchArgs : UpdateBranchArgs
{
    public Guid Id { get; set; }
}

public class UpdateBranchArgs : UpdateLookupArgs
{
    public string Address { get; set; }
    public List<string> PacsRouterRealIP { get; set; }
    public List<string> PacsRouterLocalIP { get; set; }
    public string PacsRouterAEtitle { get; set; }
    public string IntegrationCode { get; set; }
    public GeoLocation MapsLocation { get; set; }
    public List<(byte Day, TimeSpan Start, TimeSpan End)> WorkingTimes { get; set; }
    public CreateBranchDefaultCoverageArgs DefaultCoverage { get; set; }
}

public class CreateBranchDefaultCoverageArgs
{
    public Guid ProviderId { get; set; }
    public string ProviderCode { get; set; }
    public string ProviderName { get; set; }
    public Guid CoveragePlanId { get; set; }
    public string CoveragePlanCode { get; set; }
    public string CoveragePlanName { get; set; }
}

/// <summary>
/// BranchManager ignores blank string filters and null or empty id lists; the rest match by
/// substring, responsible user id or branch id.
/// </summary>
public class BranchCreateFilteredQueryArgs : LookupCreateFilteredQueryArgs
{
    public string Address { get; set; }
    public string PacsRouterRealIP { get; set; }
    public string PacsRouterLocalIP { get; set; }
    public string PacsRouterAEtitle { get; set; }
    public string ResponsiblePersonal { get; set; }
    public List<Guid> UserIds { get; set; }
    public List<Guid> BranchIds { get; set; }
}

/// <summary>
/// BranchId and BranchCode from this request are stamped onto every additional info entry built
/// from it, rather than read from the branch entity.
/// </summary>
public class AddAdditionalInfoToBranchArgs
{
    public Guid BranchId { get; set; }
    public string BranchCode { get; set; }
    public List<AdditionalInfoArgs> AdditionalInfo { get; set; }
}
