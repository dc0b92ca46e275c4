using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.Exporters.FileGeneration;

/// <summary>
///     Captures the files created when exporting a comparison.
/// </summary>
public record AvailableFiles
{
    /// <summary>
    ///     The original document file.
    /// </summary>
    public FilePath? OriginalFile { get; init; }

    /// <summary>
    ///     The revised document file.
    /// </summary>
    public FilePath? RevisedFile { get; init; }

    /// <summary>
    ///     The original PDF file.
    /// </summary>
    public FilePath? OriginalPdf { get; init; }

    /// <summary>
    ///     The revised PDF file.
    /// </summary>
    public FilePath? RevisedPdf { get; init; }

    /// <summary>
    ///     The changes JSON file.
    /// </summary>
    public FilePath? ChangesJson { get; init; }

    /// <summary>
    ///     The scrollmap file.
    /// </summary>
    public FilePath? Scrollmap { get; init; }

    /// <summary>
    ///     The redline summary PDF file.
    /// </summary>
    public FilePath? RedlinePdf { get; init; }

    /// <summary>
    ///     The redline DOCX file.
    /// </summary>
    public FilePath? RedlineDocx { get; init; }

    /// <summary>
    ///     The redline PPTX file.
    /// </summary>
    public FilePath? RedlinePptx { get; init; }

    /// <summary>
    ///     The redline XLSX file.
    /// </summary>
    public FilePath? RedlineXlsx { get; init; }

    /// <summary>
    ///     The redline track changes DOCX file.
    /// </summary>
    public FilePath? TrackChanges { get; init; }

    /// <summary>
    ///     The side-by-side summary PDF file.
    /// </summary>
    public FilePath? SideBySidePdf { get; init; }

    /// <summary>
    ///     The changelist JSON file.
    /// </summary>
    public FilePath? ChangelistJson { get; init; }

    /// <summary>
    ///     The clauses JSON file.
    /// </summary>
    public FilePath? ClausesJson { get; init; }

    /// <summary>
    ///     The summary page file.
    /// </summary>
    public FilePath? SummaryPage { get; init; }
}
