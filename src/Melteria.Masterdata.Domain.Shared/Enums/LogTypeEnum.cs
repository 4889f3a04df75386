/*
 * Byte-backed log categories numbered explicitly from 1, so zero has no name.
 */
namespace Melteria.Masterdata.Enums;

public enum LogTypeEnum : byte
{
    Provider = 1,
    CoveragePlanService = 2
}
