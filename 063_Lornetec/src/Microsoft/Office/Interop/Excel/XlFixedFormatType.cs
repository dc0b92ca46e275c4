using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel;


/// <summary>
/// Specifies the format of the published document.
/// </summary>
[TypeIdentifier("00020813-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Excel.XlFixedFormatType")]
public enum XlFixedFormatType
{
    /// <summary>
    /// PDF.
    /// </summary>
    xlTypePDF = 0,
    /// <summary>
    /// XPS.
    /// </summary>
    xlTypeXPS = 1,
}
