/*
 * Tells whether a hyperlink field points inside or outside the document.
 */
namespace Lornetec.Docx.Model.FieldInstructions;

public enum FieldHyperlinkType
{
    Internal,
    External,
}
