using System.Runtime.InteropServices;


namespace Microsoft.Office.Interop.Excel;

/// <summary>
/// Represents a Microsoft Excel workbook.
/// </summary>
[ComImport]
[TypeIdentifier]
[Guid("000208DA-0000-0000-C000-000000000046")]
[InterfaceType(ComInterfaceType.InterfaceIsDual)]
public interface Workbook
{
    /// <summary>The Excel application that holds the workbook.</summary>
    Application Application { get; }

    /// <summary>The file name of the workbook, without the folder.</summary>
    string Name { get; }

    /// <summary>The folder of the workbook; empty for a workbook that was never saved.</summary>
    string Path { get; }

    /// <summary>The folder and file name of the workbook.</summary>
    string FullName { get; }

    /// <summary>True when the workbook was opened read-only.</summary>
    bool ReadOnly { get; }

    /// <summary>False when the workbook has changes that were not saved.</summary>
    bool Saved { get; set; }

    /// <summary>The password that must be supplied to open the workbook.</summary>
    string Password { get; set; }

    /// <summary>The windows showing the workbook.</summary>
    Windows Windows { get; }

    /// <summary>Saves the workbook under another name or format.</summary>
    void SaveAs([In][Optional] object Filename, [In][Optional] object FileFormat, [In][Optional] object Password,
        [In][Optional] object WriteResPassword, [In][Optional] object ReadOnlyRecommended, [In][Optional] object CreateBackup,
        [In][Optional] object AccessMode, [In][Optional] object ConflictResolution, [In][Optional] object AddToMru,
        [In][Optional] object TextCodepage, [In][Optional] object TextVisualLayout, [In][Optional] object Local);

    /// <summary>Saves a copy of the workbook to a file without changing the open workbook.</summary>
    void SaveCopyAs([In][Optional] object Filename);

    /// <summary>Closes the workbook.</summary>
    void Close([In][Optional] object SaveChanges, [In][Optional] object Filename, [In][Optional] object RouteWorkbook);

    /// <summary>Publishes the workbook as PDF or XPS.</summary>
    void ExportAsFixedFormat([In] XlFixedFormatType Type, [In][Optional] object Filename, [In][Optional] object Quality,
        [In][Optional] object IncludeDocProperties, [In][Optional] object IgnorePrintAreas, [In][Optional] object From,
        [In][Optional] object To, [In][Optional] object OpenAfterPublish, [In][Optional] object FixedFormatExtClassPtr);
}
