/*
 * Four footnote placements, from page bottom through document end.
 */
namespace Lornetec.Docx.Model.Styles.Properties
{
    public enum FootnotePosition { PageBottom, BeneathText, SectEnd, DocEnd }
}
