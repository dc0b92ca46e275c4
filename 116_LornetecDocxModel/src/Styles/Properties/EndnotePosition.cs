/*
 * Endnotes go either at section end or at document end.
 */
namespace Lornetec.Docx.Model.Styles.Properties
{
    public enum EndnotePosition { SectEnd, DocEnd }
}
