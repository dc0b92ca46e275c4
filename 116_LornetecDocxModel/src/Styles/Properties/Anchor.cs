/*
 * Three positioning frames for Anchor: text, margin or page.
 */
namespace Lornetec.Docx.Model.Styles.Properties
{
    public enum Anchor { Text, Margin, Page }
}
