/*
 * Font kinds, Type1 as 1 and TrueType as 2, with no zero member.
 */
namespace Lornetec.PDF.PDFium
{
    public partial class PDFiumDocument
    {
        internal static partial class API
        {
            public enum FontType
            {
                Type1 = 1,
                TrueType = 2
            }
        }
    }
}
