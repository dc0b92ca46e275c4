using ElraVan.WebHost;
using Lornetec.Dms;

namespace Lornetec.CompareTool.Exporters.Configuration;

/// <summary>
/// Resolves extension information for exporters by determining which output formats they support.
/// Inspects exporter capabilities and ID to return appropriate ENextStepOutputExtension values.
/// </summary>
public static class ExporterExtensionResolver
{
    /// <summary>
    /// Gets the supported extensions for an exporter by checking its capabilities.
    /// </summary>
    /// <param name="exporter">The exporter to resolve extensions for</param>
    /// <returns>A list of supported ENextStepOutputExtension values</returns>
    public static List<ENextStepOutputExtension> GetSupportedExtensions(IOutputExporter exporter)
    {
        // First try to get extensions from the exporter's SupportedExtensions property
        if (exporter.SupportedExtensions?.Any() == true)
        {
            // Strings that map to nothing are dropped, so a list such as only "zip" maps to empty
            // and falls through to the ID defaults below.
            var mappedExtensions = MapToNextStepExtensions(exporter.SupportedExtensions);
            // An empty mapped list is treated the same as no SupportedExtensions at all, so an
            // exporter never ends up with zero extensions.
            if (mappedExtensions.Any())
            {
                return mappedExtensions;
            }
        }

        // Fall back to default mapping based on exporter ID
        return GetDefaultExtensionsForExporterId(exporter.Id);
    }

    /// <summary>
    /// Maps string extensions to ENextStepOutputExtension values.
    /// </summary>
    /// <param name="extensions">List of extension strings (e.g., "pdf", "docx")</param>
    /// <returns>List of corresponding ENextStepOutputExtension values</returns>
    public static List<ENextStepOutputExtension> MapToNextStepExtensions(IList<string> extensions)
    {
        // Order follows the input and duplicates are kept, so "pdf" and ".pdf" together give pdf
        // twice, and "csv", "rtf" and "txt" give csv three times.
        var result = new List<ENextStepOutputExtension>();
        
        foreach (var ext in extensions)
        {
            // Each entry is lowercased before matching, so a null entry in the list throws a
            // NullReferenceException.
            var mapped = MapExtensionString(ext);
            if (mapped.HasValue)
            {
                result.Add(mapped.Value);
            }
        }
        
        return result;
    }
    
    /// <summary>
    /// Maps a single extension string to ENextStepOutputExtension enum.
    /// </summary>
    /// <param name="extension">Extension string (e.g., "pdf", "docx", ".pdf")</param>
    /// <returns>The corresponding ENextStepOutputExtension or null if not mappable</returns>
    private static ENextStepOutputExtension? MapExtensionString(string extension)
    {
        // Matching is case-insensitive and accepts the extension with or without its leading dot,
        // so "PDF", ".Pdf" and "pdf" all give pdf; "emailbody" is matched only without a dot.
        return extension.ToLowerInvariant() switch
        {
            "pdf" or ".pdf" => ENextStepOutputExtension.Pdf,
            "docx" or ".docx" => ENextStepOutputExtension.Docx,
            "html" or ".html" => ENextStepOutputExtension.Html,
            "xlsx" or ".xlsx" => ENextStepOutputExtension.Xlsx, 
            "pptx" or ".pptx" => ENextStepOutputExtension.Pptx,
            "csv" or ".csv" => ENextStepOutputExtension.Csv,
            "rtf" or ".rtf" => ENextStepOutputExtension.Csv, // RTF maps to CSV category
            "txt" or ".txt" => ENextStepOutputExtension.Csv, // Text maps to CSV category
            "emailbody" => ENextStepOutputExtension.Html, // Email body is HTML
            ".md" or "md" => ENextStepOutputExtension.Md,
            _ => null
        };
    }

    /// <summary>
    /// Gets default extensions based on exporter ID.
    /// This serves as a fallback when SupportedExtensions is not populated.
    /// </summary>
    /// <param name="exporterId">The exporter ID</param>
    /// <returns>List of default extensions for the exporter</returns>
    private static List<ENextStepOutputExtension> GetDefaultExtensionsForExporterId(ExporterId exporterId)
    {
        // Exporter IDs not listed here get pdf only, so a new exporter that leaves
        // SupportedExtensions empty can export nothing but PDF until it is added to this switch.
        return exporterId switch
        {
            // Document formats that typically support PDF, DOCX, and CSV
            ExporterId.Microsoft365 => [ENextStepOutputExtension.Pdf, ENextStepOutputExtension.Docx, ENextStepOutputExtension.Xlsx, ENextStepOutputExtension.Pptx, ENextStepOutputExtension.Csv, ENextStepOutputExtension.Html],
            ExporterId.Word => [ENextStepOutputExtension.Pdf, ENextStepOutputExtension.Docx, ENextStepOutputExtension.Xlsx, ENextStepOutputExtension.Pptx, ENextStepOutputExtension.Csv],
            ExporterId.WordOnline => [ENextStepOutputExtension.Pdf, ENextStepOutputExtension.Docx, ENextStepOutputExtension.Xlsx, ENextStepOutputExtension.Pptx, ENextStepOutputExtension.Csv, ENextStepOutputExtension.Html],
            ExporterId.GoogleWorkspace => [ENextStepOutputExtension.Pdf, ENextStepOutputExtension.Docx, ENextStepOutputExtension.Xlsx, ENextStepOutputExtension.Pptx, ENextStepOutputExtension.Csv],
            ExporterId.GoogleWorkspaceForWord  => [ENextStepOutputExtension.Pdf, ENextStepOutputExtension.Docx, ENextStepOutputExtension.Xlsx, ENextStepOutputExtension.Pptx, ENextStepOutputExtension.Csv],
            ExporterId.SharePoint => [ENextStepOutputExtension.Pdf, ENextStepOutputExtension.Docx, ENextStepOutputExtension.Xlsx, ENextStepOutputExtension.Pptx, ENextStepOutputExtension.Csv],
            ExporterId.Dropbox => [ENextStepOutputExtension.Pdf, ENextStepOutputExtension.Docx, ENextStepOutputExtension.Xlsx, ENextStepOutputExtension.Pptx, ENextStepOutputExtension.Csv],
            ExporterId.Box => [ENextStepOutputExtension.Pdf, ENextStepOutputExtension.Docx, ENextStepOutputExtension.Xlsx, ENextStepOutputExtension.Pptx, ENextStepOutputExtension.Csv],
            ExporterId.AzureBlob => [ENextStepOutputExtension.Pdf, ENextStepOutputExtension.Docx, ENextStepOutputExtension.Xlsx, ENextStepOutputExtension.Pptx, ENextStepOutputExtension.Csv],

            // Specialized exporters
            ExporterId.MicrosoftAddin => [ENextStepOutputExtension.Pdf, ENextStepOutputExtension.Docx, ENextStepOutputExtension.Xlsx, ENextStepOutputExtension.Pptx, ENextStepOutputExtension.Csv],
            ExporterId.File => [ENextStepOutputExtension.Pdf, ENextStepOutputExtension.Docx, ENextStepOutputExtension.Xlsx, ENextStepOutputExtension.Pptx, ENextStepOutputExtension.Csv],
            _ => [ENextStepOutputExtension.Pdf] // Default fallback
        };
    }
}
