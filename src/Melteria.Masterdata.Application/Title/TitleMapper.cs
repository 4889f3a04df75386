/*
 * Maps a TitleEntity to a TitleDto holding its Id and Name.
 */
namespace Melteria.Masterdata.Title;

public static class TitleMapper
{
    public static TitleDto ToTitleDto(this TitleEntity source)
    {
        return new TitleDto(source.Id, source.Name);
    }
}
