using ElraVan.WebHost;
using Lornetec.Dms;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.Exporters.Configuration;

/// <summary>
/// Provides utilities for handling export file names, including extension resolution and character limit trimming.
/// Handles character limits for different export destinations and extension mapping for export operations.
/// </summary>
public static class ExportFileNameHelper
{
    /// <summary>
    /// Converts an ENextStepOutputExtension to the corresponding string extension with dot prefix.
    /// </summary>
    /// <param name="extension">The extension enum value</param>
    /// <returns>The extension string (e.g., ".pdf", ".docx")</returns>
    public static string GetExtensionString(ENextStepOutputExtension @extension)
    {
        // automatic gives an empty string, so a caller that appends it gets a name with no
        // extension; enum values not listed get ".pdf".
        return extension switch
        {
            ENextStepOutputExtension.Pdf => ".pdf",
            ENextStepOutputExtension.Docx => ".docx",
            ENextStepOutputExtension.Xlsx => ".xlsx",
            ENextStepOutputExtension.Pptx => ".pptx",
            ENextStepOutputExtension.Csv => ".csv",
            ENextStepOutputExtension.Html => ".html",
            ENextStepOutputExtension.Md => ".md",
            ENextStepOutputExtension.Automatic => "",
            _ => ".pdf" // Default fallback
        };
    }

    /// <summary>
    /// Gets the maximum allowed filepath length for a specific export destination.
    /// </summary>
    /// <param name="exporter">The exporter</param>
    /// <returns>Maximum allowed filepath length in characters</returns>
    public static int GetMaxFileNameLength(IOutputExporter exporter)
    {
        // Although this method is named for the file name, the value returned is the exporter's
        // limit on the whole file path.
        return exporter.FilePathMaxCharacterLimit;
    }
    
    /// <summary>
    /// Trims a filename to fit within the export destination's character limit.
    /// </summary>
    /// <param name="fileName">The original filename</param>
    /// <param name="extension">The file extension with dot prefix (e.g., ".pdf")</param>
    /// <param name="exporter">The exporter</param>
    /// <returns>Trimmed filename without extension</returns>
    public static string TrimFileNameForExporter(string fileName, string extension, IOutputExporter exporter)
    {
        // The limit is compared with the bare name alone, so a name at exactly maxLength is
        // returned unchanged even though the extension would push it over.
        var maxLength = GetMaxFileNameLength(exporter);
        
        // If within limits, return as-is
        if (fileName.Length <= maxLength)
        {
            // This early return also keeps the name when maxLength is zero or negative only if the
            // name is empty; any other name goes on to trimming.
            return fileName;
        }
        
        // Create a FileName with the filename and extension to leverage the built-in trimming
        // Note: We use a dummy extension first to create the FileName object, then replace it
        var tempFileName = FileName.Parse("dummy" + extension);
        // Parsing "dummy" + extension turns the dotted extension string into the Extension value
        // that FileName.Create expects, so a ".pdf" argument is passed in the same form the parser
        // produces.
        var baseFileName = FileName.Create(fileName, tempFileName.Extension);
        
        // Let the FileName class handle the trimming logic
        var trimmedFileName = baseFileName.TrimToLength(maxLength);
        
        // Return the name without extension
        return trimmedFileName.WithoutExt;
    }
}
