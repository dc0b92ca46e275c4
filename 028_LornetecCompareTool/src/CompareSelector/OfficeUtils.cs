/*
 * Decides whether a pair of files goes to Office for comparison: only when both are Excel
 * workbooks or both are PowerPoint presentations, so a workbook paired with a presentation returns
 * false.
 */
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.CompareSelector;

public static class OfficeUtils
{
    public static bool ShouldCompareInOffice(string filePathLeft, string filePathRight)
    {
        var isTwoExcels = filePathLeft.IsExcelWorkbook()
                                && filePathRight.IsExcelWorkbook();
        var isTwoPowerpoints = filePathLeft.IsPowerPointPresentation()
                               && filePathRight.IsPowerPointPresentation();

        return isTwoExcels || isTwoPowerpoints;
    }
}
