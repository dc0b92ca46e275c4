using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel;


/// <summary>
/// Specifies the quality of the published document.
/// </summary>
[TypeIdentifier("00020813-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Excel.XlFixedFormatQuality")]
public enum XlFixedFormatQuality
{
    /// <summary>
    /// Standard quality published document (the default quality).
    /// </summary>
    xlQualityStandard = 0,
    /// <summary>
    /// Minimum quality published document.
    /// </summary>
    xlQualityMinimum = 1,
}
