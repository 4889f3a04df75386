/*
 * Extension methods that copy cross-tenant provider data between entities, request DTOs, manager
 * args and response DTOs, field by field and with no checks.
 */
using Melteria.Masterdata.Args.CrossTenentProvider;

namespace Melteria.Masterdata.CrossTenentProvider;
public static class CrossTenentProviderMapper
{
    /// <summary>
    /// The DTO is built positionally, so the arguments must follow its constructor order (Id,
    /// CrossTenantId, NameArabic, NameEnglish, IsActive).
    /// </summary>
    public static CrossTenentProviderDto ToCrossTenentProviderDto(this CrossTenentProviderEntity source)
     => new(source.Id, source.CrossTenantId, source.NameArabic, source.NameEnglish, source.IsActive);
    /// <summary>
    /// The list filter passes a collection of CrossTenentIds, so several cross-tenant ids can be
    /// matched at once.
    /// </summary>
    public static CrossTenentProviderCreateFilteredQueryArgs ToCrossTenentProviderCreateFilteredQueryArgs(this CrossTenentProviderGetListDto source)
    => new()
    {
        CrossTenentIds = source.CrossTenentIds,
        NameArabic = source.NameArabic,
        NameEnglish = source.NameEnglish,
        IsActive = source.IsActive

    };
    /// <summary>
    /// The update args have no Id, and the entity is chosen separately. The create args below take
    /// the Id as a parameter.
    /// </summary>
    public static UpdateCrossTenentProviderArgs ToUpdateCrossTenentProviderArgs(this CreateUpdateCrossTenentProviderDto source)
    => new()
    {
        CrossTenantId = source.CrossTenantId,
        NameArabic = source.NameArabic,
        NameEnglish = source.NameEnglish,
        IsActive = source.IsActive

    };

    public static CreateCrossTenentProviderArgs ToCreateCrossTenentProviderArgs(this CreateUpdateCrossTenentProviderDto source, Guid id)
    => new()
    {
        Id = id,
        CrossTenantId = source.CrossTenantId,
        NameArabic = source.NameArabic,
        NameEnglish = source.NameEnglish,
        IsActive = source.IsActive

    };


}
