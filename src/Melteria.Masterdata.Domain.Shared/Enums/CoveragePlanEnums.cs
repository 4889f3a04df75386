/*
 * Byte-backed enums for coverage plan price list types, service actions and log actions.
 */
namespace Melteria.Masterdata.Enums;

public enum CoveragePlanMainPriceListTypeEnum : byte
{
    Standard = 1,
    /// <summary>
    /// Primary is an alias of Standard, so both have the value 1 and compare equal.
    /// </summary>
    Primary = Standard,
    Complementary = 2,
    LastComplementary = 3
}

public enum CoveragePlanServiceAction : byte
{
    Unknow = 0,
    Delete = 1,
    Add = 2
}

public enum CoveragePlanLogActionEnum : byte
{
    AddService = 1,
    UpdateService = 2,
    DeleteService = 3,
    AddServices = 4,
    UpdateServices = 5,
    DeleteServices = 6
}
