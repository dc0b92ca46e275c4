/*
 * The four style kinds: paragraph, table, numbering and character.
 */
namespace Lornetec.Docx.Format.Styles;

public enum StyleDefinitionType
{
    Paragraph,
    Table,
    Numbering,
    Character,
}
