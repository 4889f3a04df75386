/*
 * Byte-backed handler kind, implicitly 0 for Primary and 1 for Secondary.
 */
namespace Melteria.Masterdata.Enums;

public enum RequestHandlerTypeEnum : byte
{
    Primary,
    Secondary
}
