/*
 * Identity-type contracts. Unlike the sibling lookup records, IdentityTypeDto is a class with
 * get-only properties set by its primary constructor, so two instances compare by reference.
 */
namespace Melteria.Masterdata.IdentityType;

public class IdentityTypeDto(Guid id, string code, string name, string secondaryLanguageName, string description, bool isActive)
{
    public Guid Id { get; } = id;
    public string Code { get; } = code;
    public string Name { get; } = name;
    public string SecondaryLanguageName { get; } = secondaryLanguageName;
    public string Description { get; } = description;
    public bool IsActive { get; } = isActive;
}

public class CreateUpdateIdentityTypeDto : CreateUpdateLookupDto;

public class IdentityTypeGetListDto : LookupGetListDto;
