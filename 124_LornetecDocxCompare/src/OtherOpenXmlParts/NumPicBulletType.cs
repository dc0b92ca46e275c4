/*
 * Distinguishes the two picture-bullet forms used in numbering: Pict and Drawing.
 */
namespace Lornetec.Docx.Compare.OtherOpenXmlParts
{
    internal enum NumPicBulletType
    {
        Pict,
        Drawing
    }
}
