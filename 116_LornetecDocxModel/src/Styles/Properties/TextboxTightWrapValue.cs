/*
 * Which textbox lines wrap tightly: none, all, first/last, or one.
 */
namespace Lornetec.Docx.Model.Styles.Properties
{
    public enum TextboxTightWrapValue
    {
        None, AllLines, FirstAndLastLine, FirstLineOnly, LastLineOnly
    }
}
