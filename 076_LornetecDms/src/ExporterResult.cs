namespace Lornetec.Dms;

/// <summary>
/// The outcome of an export: true when saved, false when it failed, null when the user cancelled.
/// </summary>
/// <param name="Success">True, false, or null for cancelled.</param>
/// <param name="ResultMsg">The message shown to the user.</param>
public record ExporterResult(bool? Success, string ResultMsg)
{
    /// <summary>The name the DMS saved the document under, when it reported one.</summary>
    public string? SavedFileName { get; init; }

    /// <summary>The version the DMS gave the saved document, when known.</summary>
    public string? SavedVersion { get; init; }

    /// <summary>Where the exporter wrote each exported file, when it writes them locally.</summary>
    public string[]? ExportedFilePaths { get; init; }

    /// <summary>The ids the exported files were registered under, in the order of <see cref="ExportedFilePaths"/>.</summary>
    public string[]? FileUuids { get; init; }
}
