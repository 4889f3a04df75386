/*
 * Converts additional info DTOs into domain args one to one, keeping each type id, each value and
 * the list order.
 */
using Melteria.Masterdata.Args.AdditionalInfo;

namespace Melteria.Masterdata.AdditionalInfo;

public static class AdditionalInfoMapper
{
    public static List<AdditionalInfoArgs> ToAdditionalInfo(this List<AdditionalInfoDtoForValueObject> source)
        => source.Select(x => new AdditionalInfoArgs(x.AdditionalInfoTypeId, x.AdditionalInfoValue)).ToList();
}
