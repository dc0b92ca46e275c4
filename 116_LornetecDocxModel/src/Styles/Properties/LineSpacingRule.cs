/*
 * How a line spacing value applies: auto, exact, or as a minimum.
 */
namespace Lornetec.Docx.Model.Styles.Properties
{
    public enum LineSpacingRule { Auto, Exact, AtLeast }
}
