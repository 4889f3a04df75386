/*
 * Byte-backed action kinds, implicitly numbered 0 and 1 in declaration order.
 */
namespace Melteria.Masterdata.Enums;

public enum LocalUserActionType : byte
{
    UserProfile,
    UPDATE
}
