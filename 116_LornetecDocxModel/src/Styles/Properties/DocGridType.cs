/*
 * Four document grid modes, from Default through SnapToChars.
 */
namespace Lornetec.Docx.Model.Styles.Properties
{
    public enum DocGridType
    {
        Default, Lines, LinesAndChars, SnapToChars
    }
}
