using System;
using Lornetec.Dms.InputFile;

namespace Lornetec.Dms;

/// <summary>
/// Extra options handed to an exporter.
/// </summary>
/// <param name="ExportInitialDirectoryPolicy">Which folder a save dialog opens in first.</param>
/// <param name="InputFiles">The two compared input files, when known.</param>
/// <param name="ExporterQuickSaveOptions">Quick save settings, or null when quick save is off.</param>
public record ExporterOptions(
    ExportInitialDirectoryPolicy ExportInitialDirectoryPolicy,
    (IInputFile OriginalInputFile, IInputFile ModifiedInputFile)? InputFiles = null,
    ExporterQuickSaveOptions? ExporterQuickSaveOptions = null)
{
    /// <summary>
    /// Title of the save dialog; exporters use their own when null.
    /// </summary>
    public string? Title { get; init; }

    /// <summary>
    /// Whether the export runs as a background job.
    /// </summary>
    public bool IsBackgroundJob { get; init; }

    /// <summary>
    /// Called with (processed, total) while several files are saved.
    /// </summary>
    public Action<int, int>? OnProgress { get; init; }

    /// <summary>
    /// Whether the clipboard exporter copies the output as text rather than as a file.
    /// </summary>
    public bool ClipboardCopyAsText { get; init; }

    /// <summary>
    /// Whether an email of the outputs carries the DMS link of the original input file.
    /// </summary>
    public bool IncludeLeftDmsLink { get; init; }

    /// <summary>
    /// Whether an email of the outputs carries the DMS link of the modified input file.
    /// </summary>
    public bool IncludeRightDmsLink { get; init; }
}
