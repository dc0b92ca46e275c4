/*
 * Lists what follows a numbering label: a tab, a space or nothing.
 */
namespace Lornetec.Docx.Model.Numbering;

public enum NumberingLevelSuffix
{
    Tab,
    Space,
    Nothing,
}
