/*
 * Classifies drawing content as an image, a text box, or anything else.
 */
namespace Lornetec.Docx.Compare.Utils
{
    internal enum DrawingContentType
    {
        Image,
        TextBox,
        Other
    }
}
