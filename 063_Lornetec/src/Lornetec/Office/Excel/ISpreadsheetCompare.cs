namespace Lornetec.Office.Excel;

/// <summary>
///     Provides mechanisms to run the Spreadsheet Compare application.
/// </summary>
public interface ISpreadsheetCompare
{
    /// <summary>
    ///     Starts the Spreadsheet Compare application to compare two Excel files.
    /// </summary>
    /// <param name="fileLeft">The left side file.</param>
    /// <param name="fileRight">The right side file.</param>
    void RunSpreadsheetCompare(string fileLeft, string fileRight);
}
