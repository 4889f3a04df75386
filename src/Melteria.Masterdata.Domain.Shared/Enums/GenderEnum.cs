/*
 * Byte-backed gender filter where All, value 0, is also the default.
 */
namespace Melteria.Masterdata.Enums;

public enum GenderEnum : byte
{
    All = 0,
    Male = 1,
    Female = 2
}
