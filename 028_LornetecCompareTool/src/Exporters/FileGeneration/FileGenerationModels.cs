using System;
using Lornetec.CompareTool.Core;
using Lornetec.CompareTool.Activation;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Dms;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareRunner.Runners;
using Lornetec.IpcClient.Exporter.Abstractions.Models;

namespace Lornetec.CompareTool.Exporters.FileGeneration
{
    /// <summary>
    /// Records a file generation request with all parameters needed for processing
    /// </summary>
    public record FileGenerationRequest
    {
        /// <summary>
        /// The comparison item being processed
        /// </summary>
        public required ComparisonItem Comparison { get; init; }

        /// <summary>
        /// The saving context for file operations
        /// </summary>
        public required SavingContext SavingContext { get; init; }

        /// <summary>
        /// The requested output file type
        /// </summary>
        public required ArtifactIdentifiers RequestedFileType { get; init; }

        /// <summary>
        /// Requested output file format extension (e.g., .pdf, .docx)
        /// </summary>
        public required FileExtension TargetFormat { get; init; }

        /// <summary>
        /// Input files available for generation
        /// </summary>
        public required FileGenerationInputs Files { get; init; }

        /// <summary>
        /// Work profile context for checking generation availability
        /// </summary>
        public required WorkProfile WorkProfile { get; init; }

        /// <summary>
        /// Licensed features context for checking generation availability
        /// </summary>
        public required Func<LicensedFeatures> LicensedFeatures { get; init; }

        /// <summary>
        /// Additional options specific to the file type being generated
        /// </summary>
        public ExportOptions? Options { get; init; }
    }

    /// <summary>
    /// Available input files for file generation, matching ProcessingStatus file properties
    /// </summary>
    public record FileGenerationInputs
    {
        // PDF and source inputs
        public FilePath? OriginalFile { get; init; }
        /// <summary>
        /// Only OriginalFile and RevisedFile are read by InputFileExportGenerator; whichever one
        /// the requested type points at must be non-null or CanGenerate returns false.
        /// </summary>
        public FilePath? RevisedFile { get; init; }

        // Processing files (output from CtNetExporter)
        public FilePath? CtNetReportFile { get; init; }
        /// <summary>
        /// Final and filtered PDFs are carried alongside the inputs, but InputFileExportGenerator
        /// never reads them.
        /// </summary>
        public FilePath? FinalPdfFile { get; init; }
        public FilePath? FilteredPdfFile { get; init; }

        // MVW daily summary input
        public MvwDailyComparisonSummary? SummaryContent { get; init; }

        // Original-order metadata and original-ordered exports supplied by CtNetExporter.
        public bool? IsInputFileSwapped { get; init; }
        /// <summary>
        /// These original-order paths sit beside IsInputFileSwapped, which is nullable, so null is
        /// a third state distinct from false.
        /// </summary>
        public FilePath? PartialReportFileOriginalOrder { get; init; }
        public FilePath? FilteredPdfFileOriginalOrder { get; init; }
        public FilePath? SingleDocumentChangesReportFileOriginalOrder { get; init; }
    }

    /// <summary>
    /// Export options for standard file generation
    /// </summary>
    public record ExportOptions
    {
        /// <summary>
        /// Whether to include the cover page in the generated file
        /// </summary>
        public bool IncludeCoverPage { get; init; }

        /// <summary>
        /// Whether to include the summary page in the generated file
        /// </summary>
        public bool IncludeSummaryPage { get; init; }

        /// <summary>
        /// Whether to include all changes or only changed pages
        /// </summary>
        public bool IncludeAllChanges { get; init; }

        /// <summary>
        /// Whether to include the changed pages first page (single document mode)
        /// </summary>
        public bool IncludeChangedPagesFirstPage { get; init; }

        /// <summary>
        /// Side to keep for single document changes report file generation (Original or Revised)
        /// This determines whether to generate a report from the original document or revised document
        /// </summary>
        public string Side { get; init; } = string.Empty;
    }
}
