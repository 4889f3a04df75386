/*
 * Byte-backed flag where Optional is zero, so default(ObligatorinessEnum) reads as Optional.
 */
namespace Melteria.Masterdata.Enums;

public enum ObligatorinessEnum : byte
{
    Optional,
    Mandatory
}
