using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareRunner;

public static class LauncherRules
{
    /// <summary>
    /// Check if two files represent a pair of documents that are comparable using native 
    /// Word, PowerPoint or Excel desktop comparison.
    /// </summary>
    public static bool CanCompareWithOffice(string olderFile, string newerFile)
    {
        // Both files must belong to the same application; a Word file paired with a workbook gives
        // false.
        var isWordCompareable = olderFile.IsHandledByWord() && newerFile.IsHandledByWord();
        var isPptCompareable = olderFile.IsPowerPointPresentation() && newerFile.IsPowerPointPresentation();
        var isExcelCompareable = olderFile.IsExcelWorkbook() && newerFile.IsExcelWorkbook();
        // Files that only convert to Word also count, which is why this is checked separately from
        // native Word handling.
        var isRtfCompareable = olderFile.IsConvertableToWord() && newerFile.IsConvertableToWord();
            
        return isWordCompareable || isPptCompareable || isExcelCompareable || isRtfCompareable;
    }

    /// <summary>
    /// Check if two files represent a pair of documents that are comparable using the 
    /// Lornetec compare engine.
    /// </summary>
    public static bool CanCompareWithLornetec(string olderFile, string newerFile)
    {
        // Unlike the Office check, the two files may be of different supported types, such as a
        // PDF against a Word document.
        var isOlderSupported = olderFile.IsHandledByWord() || olderFile.IsPowerPointPresentation() || olderFile.IsExcelWorkbook() || olderFile.IsPdf() || olderFile.IsPlainText();
        var isNewerSupported = newerFile.IsHandledByWord() || newerFile.IsPowerPointPresentation() || newerFile.IsExcelWorkbook() || newerFile.IsPdf() || newerFile.IsPlainText();
            
        return isOlderSupported && isNewerSupported;
    }
}
