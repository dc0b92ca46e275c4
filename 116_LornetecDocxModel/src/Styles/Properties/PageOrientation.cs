/*
 * Page orientation, portrait or landscape, with Portrait as zero.
 */
namespace Lornetec.Docx.Model.Styles.Properties
{
    public enum PageOrientation { Portrait, Landscape }
}
