/*
 * Gathers the string constants used for export configuration, formats, file extensions, contexts
 * and filename limits, plus a two-way mapping between export types and artifact identifiers.
 * GetExportId turns an export type and an optional format into the identifier of the artifact to
 * produce. GetExportType maps an identifier back to its type, folding the format variants of a
 * type into that one type. Apart from these two methods, only ReportExtensionFor holds logic; the
 * remaining nested classes are plain constant groups.
 */
using Lornetec.CompareTool.Core;

namespace Lornetec.CompareTool.Exporters;

public static class ExportConstants
{
    public static class ExportTypeMapping
    {
        /// <summary>
        /// Format is compared lower-cased, so "PDF" matches "pdf". For Redline, a null or unknown
        /// format falls back to RedlineDocx: ("PDF") gives RedlinePdf, while "csv" gives
        /// RedlineDocx. Original and Revised pick their PDF identifier only for "pdf" and otherwise
        /// the plain one. NativeOfficeTrackChanges throws NotSupportedException, so callers must
        /// route it elsewhere before calling. Any type not listed also falls back to RedlineDocx.
        /// </summary>
        public static ArtifactIdentifiers GetExportId(ExportType exportType, string? format = null)
        {
            return exportType switch
            {
                ExportType.Redline => format?.ToLowerInvariant() switch
                {
                    ExportConstants.ExportFormats.Pdf => ArtifactIdentifiers.RedlinePdf,
                    ExportConstants.ExportFormats.Docx => ArtifactIdentifiers.RedlineDocx,
                    ExportConstants.ExportFormats.Pptx => ArtifactIdentifiers.RedlinePptx,
                    ExportConstants.ExportFormats.Xlsx => ArtifactIdentifiers.RedlineXlsx,
                    _ => ArtifactIdentifiers.RedlineDocx
                },
                ExportType.TrackChanges => ArtifactIdentifiers.TrackChanges,
                ExportType.NativeOfficeTrackChanges => throw new System.NotSupportedException(
                    "NativeOfficeTrackChanges export type requires special handling in ViewerExportOrchestrator. " +
                    "It launches Office directly rather than generating an artifact file."),
                ExportType.ChangedPages => ArtifactIdentifiers.ChangedPages,
                ExportType.Original => format?.ToLowerInvariant() == ExportConstants.ExportFormats.Pdf
                    ? ArtifactIdentifiers.OriginalPdf
                    : ArtifactIdentifiers.Original,
                ExportType.Revised => format?.ToLowerInvariant() == ExportConstants.ExportFormats.Pdf
                    ? ArtifactIdentifiers.RevisedPdf
                    : ArtifactIdentifiers.Revised,
                ExportType.SideBySide => ArtifactIdentifiers.SideBySide,
                ExportType.SideBySideSingleDocument => ArtifactIdentifiers.SideBySideSingle,
                ExportType.OriginalWithHighlights => ArtifactIdentifiers.OriginalHighlights,
                ExportType.RevisedWithHighlights => ArtifactIdentifiers.RevisedHighlights,
                ExportType.ChangesReport => ArtifactIdentifiers.ChangesReport,
                ExportType.DeparturesTable => ArtifactIdentifiers.DeparturesTable,
                ExportType.AiReadyRedline => ArtifactIdentifiers.AiReadyRedline,
                _ => ArtifactIdentifiers.RedlineDocx
            };
        }

        /// <summary>
        /// Covers every identifier that GetExportId names. The four Redline variants, and the plain
        /// and PDF forms of Original and Revised, each collapse to one type, so the format does not
        /// survive a round trip. Any other identifier yields null.
        /// </summary>
        public static ExportType? GetExportType(ArtifactIdentifiers exportId)
        {
            return exportId switch
            {
                ArtifactIdentifiers.RedlineDocx or
                ArtifactIdentifiers.RedlinePdf or
                ArtifactIdentifiers.RedlinePptx or
                ArtifactIdentifiers.RedlineXlsx => ExportType.Redline,
                ArtifactIdentifiers.TrackChanges => ExportType.TrackChanges,
                ArtifactIdentifiers.ChangedPages => ExportType.ChangedPages,
                ArtifactIdentifiers.Original or ArtifactIdentifiers.OriginalPdf => ExportType.Original,
                ArtifactIdentifiers.Revised or ArtifactIdentifiers.RevisedPdf => ExportType.Revised,
                ArtifactIdentifiers.SideBySide => ExportType.SideBySide,
                ArtifactIdentifiers.SideBySideSingle => ExportType.SideBySideSingleDocument,
                ArtifactIdentifiers.OriginalHighlights => ExportType.OriginalWithHighlights,
                ArtifactIdentifiers.RevisedHighlights => ExportType.RevisedWithHighlights,
                ArtifactIdentifiers.ChangesReport => ExportType.ChangesReport,
                ArtifactIdentifiers.DeparturesTable => ExportType.DeparturesTable,
                ArtifactIdentifiers.AiReadyRedline => ExportType.AiReadyRedline,
                _ => null
            };
        }
    }

    #region Constants for configuration items and their values

    /// <summary>
    /// Identifiers of export configuration items, written as lower-case hyphenated strings.
    /// </summary>
    public static class ConfigItemIds
    {
        public const string SummaryPagePosition = "summary-page-position";
        public const string CoverPagePosition = "cover-page-position";
        public const string ChangesReportPosition = "changes-report-position";
        public const string ChangesReportContents = "changes-report-contents";
        public const string ChangedPagesFirstPage = "changed-pages-first-page";
        public const string ClipboardCopyMode = "clipboard-copy-mode";
    }

    public static class AdditionalPagePositions
    {
        public const string Start = "start";
        public const string End = "end";
        public const string None = "none";
    }

    public static class ChangesReportContentOptions
    {
        public const string All = "all";
        public const string Filtered = "filtered";
        public const string MatchingFilters = "matching-filters";
    }

    public static class ChangedPagesFirstPageOptions
    {
        public const string None = "none";
        public const string Include = "include";
    }

    public static class ClipboardCopyModeOptions
    {
        public const string File = "file";
        public const string Text = "text";
    }

    #endregion

    /// <summary>
    /// Format names are lower-case and have no leading dot. GetExportId lower-cases its input
    /// before comparing against these, so a constant with an upper-case letter would never match.
    /// ReportExtensionFor also lower-cases first, so "CSV" yields "csv" and "Json" yields "json",
    /// while null or anything else yields "html".
    /// </summary>
    public static class ExportFormats
    {
        public const string Pdf = "pdf";
        public const string Docx = "docx";
        public const string Csv = "csv";
        public const string Html = "html";
        public const string EmailBody = "email-body";
        public const string Json = "json";
        public const string Xlsx = "xlsx";
        public const string Pptx = "pptx";
        public const string Md = "md";
        public const string DmsLink = "dms-link";

        /// <summary>
        /// Maps a report format onto its file extension.
        /// Unknown or unset values fall back to <see cref="Html"/>.
        /// </summary>
        public static string ReportExtensionFor(string? format)
            => (format ?? Html).ToLowerInvariant() switch
            {
                Csv => Csv,
                Json => Json,
                _ => Html
            };
    }

    /// <summary>
    /// File extensions that include the leading dot, unlike the dotless names in ExportFormats.
    /// </summary>
    public static class FileExtensionConstants
    {
        public const string Docx = ".docx";
        public const string Doc = ".doc";
        public const string Pdf = ".pdf";
        public const string Xlsx = ".xlsx";
        public const string Xls = ".xls";
        public const string Pptx = ".pptx";
        public const string Ppt = ".ppt";
        public const string Csv = ".csv";
        public const string Html = ".html";
        public const string Txt = ".txt";
        public const string Rtf = ".rtf";
        public const string Md = ".md";
    }

    public static class RequestKeys
    {
        public const string OperationIdScope = "operation-id-scope";
    }

    public static class ExportContextConstants
    {
        public const string ViewerContext = "viewer";
        public const string BackgroundContext = "background";
        public const string DirectContext = "direct";
    }

    /// <summary>
    /// Filename lengths in characters. DefaultFilenameCharacterLimit equals the 255 that
    /// ClipboardOutputExporter reports as its path limit, though that exporter returns a literal
    /// rather than this constant.
    /// </summary>
    public static class ExportLimits
    {
        public const int DefaultFilenameCharacterLimit = 255;
        public const int ConservativeFilenameLimit = 200;
        public const int MinimumFilenameLength = 10;
        public const int FilenameBufferSpace = 20;
    }

}
