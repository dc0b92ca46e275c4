/*
 * Error codes from 0 to 6: zero is success, and every other value names a failure, from unknown
 * through file, format, password, security and page.
 */
namespace Lornetec.PDF.PDFium
{
    public partial class PDFiumDocument
    {
        internal static partial class API
        {
            /// <summary>Error Codes.</summary>
            public enum FPDFErrorCode
            {
                FPDF_ERR_SUCCESS = 0, //                - No error.
                FPDF_ERR_UNKNOWN = 1, //                - Unknown error.
                FPDF_ERR_FILE = 2,
                FPDF_ERR_FORMAT = 3,
                FPDF_ERR_PASSWORD = 4,
                FPDF_ERR_SECURITY = 5,
                FPDF_ERR_PAGE = 6,
            }
        }
    }
}
