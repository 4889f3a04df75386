/*
 * Argument bags for lookup entities: the create args add only an Id to the update args, and in the
 * filter args any null or blank value adds no condition.
 */
namespace Melteria.Masterdata.Args.Shared;

public class CreateLookupArgs : UpdateLookupArgs
{
    public Guid Id { get; set; }
}

public class UpdateLookupArgs
{
    public string Code { get; set; }
    public string Name { get; set; }
    public string SecondaryLanguageName { get; set; }
    public string Description { get; set; }
    public bool IsActive { get; set; }
}

public class LookupCreateFilteredQueryArgs
{
    public string Code { get; set; }
    public string Name { get; set; }
    public string SecondaryLanguageName { get; set; }
    public string Description { get; set; }
    public bool? IsActive { get; set; }
}
