/*
 * Static extension methods that copy fields one to one between BodyPartEntity, the body-part DTOs
 * and the manager's argument objects; BodyPartAppService uses three of them when reading, listing
 * and updating body parts.
 */
namespace Melteria.Masterdata.BodyPart
{
    public static class BodyPartMapper
    {
        public static BodyPartDto ToBodyPartDto(this BodyPartEntity source)
        {
            return new BodyPartDto(source.Id, source.Code, source.Name, source.SecondaryLanguageName, source.Description, source.IsActive);
        }

        /// <summary>
        /// Only the five filter fields are copied; the service applies sorting and paging itself
        /// after the manager builds the query.
        /// </summary>
        public static Args.BodyPart.BodyPartCreateFilteredQueryArgs ToBodyPartCreateFilteredQueryArgs(this BodyPartGetListDto source)
        {
            return new Args.BodyPart.BodyPartCreateFilteredQueryArgs
            {
                Code = source.Code,
                Name = source.Name,
                SecondaryLanguageName = source.SecondaryLanguageName,
                Description = source.Description,
                IsActive = source.IsActive
            };
        }

        /// <summary>
        /// The args carry no id, because the entity to update is loaded separately and passed
        /// beside them.
        /// </summary>
        public static Args.BodyPart.UpdateBodyPartArgs ToUpdateBodyPartArgs(this CreateUpdateBodyPartDto source)
        {
            return new Args.BodyPart.UpdateBodyPartArgs
            {
                Code = source.Code,
                Name = source.Name,
                SecondaryLanguageName = source.SecondaryLanguageName,
                Description = source.Description,
                IsActive = source.IsActive
            };
        }

        /// <summary>
        /// The export row takes just Id and Name from the entity.
        /// </summary>
        public static ExportBodyPartToExcelDto ToExportBodyPartToExcelDto(this BodyPartEntity source)
        {
            return new ExportBodyPartToExcelDto
            {
                Id = source.Id,
                Name = source.Name,
            };
        }
    }
}
