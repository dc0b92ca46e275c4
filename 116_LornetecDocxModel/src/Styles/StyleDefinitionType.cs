/*
 * Four style definition kinds, paragraph, table, numbering and character, with analyzer rule
 * CA1720 suppressed on the enum.
 */
namespace Lornetec.Docx.Model.Styles
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Naming", "CA1720:Identifier contains type name", Justification = "Clashes with System.Type, for which we don't want an 'alias'")]
    public enum StyleDefinitionType
    {
        Paragraph,
        Table,
        Numbering,
        Character
    }
}
