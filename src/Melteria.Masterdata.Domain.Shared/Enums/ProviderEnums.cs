/*
 * Three byte-backed enums for payment kind, extra input field kind and provider log action, each
 * numbered explicitly from 1 so zero stays unnamed.
 */
namespace Melteria.Masterdata.Enums;

public enum PaymentTypeEnum : byte
{
    Cash = 1,
    Credit = 2
}

public enum ExtraInputFieldTypeEnum : byte
{
    Text = 1,
    Number = 2,
    Date = 3,
    DDL = 4
}

public enum ProviderLogActionEnum : byte
{
    Create = 1,
    Update = 2,
    Activate = 3,
    Deactivate = 4
}
