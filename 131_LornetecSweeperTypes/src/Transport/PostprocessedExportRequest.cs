using Lornetec.Metadata.WebHost;
using Newtonsoft.Json;

namespace Lornetec.Sweeper.Types.Transport;

/// <summary>
/// Request to export postprocessed artefacts.
/// </summary>
[Serializable]
[JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
public record PostprocessedExportRequest
{
    /// <summary>
    /// List of artefact handles to export
    /// </summary>
    public List<ArtefactHandle> Handles { get; set; } = new();
    
    /// <summary>
    /// Export names/formats identifying which exporters to use.
    /// </summary>
    public List<string>? ExportNames { get; set; }
    
    /// <summary>
    /// Primary exporter kind determining export format.
    /// </summary>
    public EMetadataExporterKind Exporter { get; set; }

    /// <summary>
    /// Specifies if the export is of specialized bundle kind
    /// </summary>
    public EMetadataBundleKind Bundle { get; set; }
    
    /// <summary>
    /// Email delivery options
    /// </summary>
    public EmailExportOptions? Email { get; set; } = null;
    
    /// <summary>
    /// Exports to save to DMS configuration
    /// </summary>
    public DmsExportOptions? Dms { get; set; } = null;
    
    /// <summary>
    /// Whether to include document index in export data
    /// </summary>
    public bool IncludeIndex { get; set; } = false;
    
    /// <summary>
    /// Whether to include document bookmarks in export data
    /// </summary>
    public bool IncludeBookmarks { get; set; } = true;
    
    /// <summary>
    /// Whether to add page numbers to exported files
    /// </summary>
    public bool IncludePageNumbers { get; set; } = false;
    
    /// <summary>
    /// Page number format template.
    /// </summary>
    public string PageNumberFormat { get; set; } = "";

    /// <summary>
    /// Position for page numbers (default is BottomCenter)
    /// </summary>
    public EPageNumberPosition PageNumberPosition { get; set; } = EPageNumberPosition.Center;

    /// <summary>
    /// Stored credentials
    /// </summary>
    public PasswordResolverDto Passwords { get; set; } = new();

    /// <summary>
    /// Whether the user has confirmed that MIP content may be removed.
    /// </summary>
    public bool ConfirmMipRemoval { get; set; } = false;
}
