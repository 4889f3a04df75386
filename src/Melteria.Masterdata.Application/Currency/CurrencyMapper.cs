/*
 * Extension methods that map currency entities to CurrencyDto, and list and update DTOs to manager
 * args, by copying matching fields.
 */
using Melteria.Masterdata.Args.Currency;
using Melteria.Shared.Common;

namespace Melteria.Masterdata.Currency;
public static class CurrencyMapper
{
    /// <summary>
    /// The DTO is built positionally, so the arguments must keep CurrencyDto's constructor order
    /// (Id, Code, Name, SecondaryLanguageName, Description, IsActive).
    /// </summary>
    public static CurrencyDto ToCurrencyDto(this CurrencyEntity source)
        => new(source.Id, source.Code, source.Name, source.SecondaryLanguageName, source.Description,source.IsActive);

    public static CurrencyCreateFilteredQueryArgs ToCurrencyCreateFilteredQueryArgs(this CurrencyGetListDto source)
    => new()
    {
        Code = source.Code,
        Name = source.Name,
        SecondaryLanguageName = source.SecondaryLanguageName,
        Description = source.Description,
        IsActive=source.IsActive
    };
    /// <summary>
    /// The update args have no Id, because the caller picks the entity to change separately.
    /// </summary>
    public static UpdateCurrencyArgs ToUpdateCurrencyArgs(this CreateUpdateCurrencyDto source)
    => new()
    {
        Code = source.Code,
        Name = source.Name,
        SecondaryLanguageName = source.SecondaryLanguageName,
        Description = source.Description,
        IsActive=source.IsActive
    };
}
