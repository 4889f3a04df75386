/*
 * Byte-backed service kinds numbered 1 to 3; zero has no named member.
 */
namespace Melteria.Masterdata.Enums;

public enum ServiceTypeEnum : byte
{
    Radiology = 1,
    Laboratory = 2,
    Procedure = 3
}
