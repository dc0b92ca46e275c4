using Lornetec.Aspose.Cells;
using Lornetec.Docx.Common.Settings;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Xlsx.ChangeList;

namespace Lornetec.Xlsx.Redline;

/// <summary>
/// Public API for comparing Excel workbooks.
/// </summary>
public sealed class XlsxComparer
{
    private readonly CellsActivator m_activator;
    private readonly ITempFileFactory? m_tempFileFactory;

    public XlsxComparer(
        CellsActivator activator,
        ITempFileFactory? tempFileFactory = null)
    {
        m_activator = activator;
        m_tempFileFactory = tempFileFactory;
    }

    /// <summary>
    /// Compare two excel workbooks.
    /// </summary>
    /// <param name="left">The original workbook.</param>
    /// <param name="right">The new workbook.</param>
    /// <param name="options">Options for the comparison.</param>
    /// <param name="cancellationToken">Token for cancelling the comparison.</param>
    /// <returns>The comparison output file and associated metadata.</returns>
    /// <exception cref="OperationCanceledException">Cancelled using CancellationToken.</exception>
    public XlsxCompareResult Compare(
        FilePath left,
        FilePath right,
        XlsxCompareOptions? options = null,
        CancellationToken? cancellationToken = default)
    {
        // Activation comes before any workbook is opened, as every compare goes through the cells
        // library.
        m_activator.Activate();

        ExcelRedlineSettings settings = options?.RedlineSettings ?? new ExcelRedlineSettings();

        // Without a requested change list, events go to a shared no-op registry and nothing is
        // recorded.
        IEventRegistry eventRegistry = options?.GenerateChangeList == true
            ? new EventRegistry()
            : NoOpEventRegistry.Instance;

        // The output path comes from the options first, then the injected temp file factory, then
        // the default factory, all named "excel_redline.xlsx".
        FilePath outputFilePath = options?.OutputPath
            ?? m_tempFileFactory?.FromFileName("excel_redline.xlsx")
                .FilePath ?? TempFileFactory.Default.FromFileName("excel_redline.xlsx")
                .FilePath;

        XlsxComparerCore core = new XlsxComparerCore(left, right, settings, eventRegistry, outputFilePath);
        core.Compare(cancellationToken);

        return new XlsxCompareResult(outputFilePath, eventRegistry, settings);
    }
}
