namespace Lornetec.HttpListener.CompareTool.Services.V2.OpenDocuments;

/// <summary>
/// One document the desktop found open in an Office host, as listed in a native open documents
/// reply.
/// </summary>
public sealed class NativeOpenDocument
{
    /// <summary>
    /// Full path or URL of the document; an unsaved document carries an untitled:// marker.
    /// </summary>
    public string FullName { get; set; }

    /// <summary>
    /// Display name of the document.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// True for the host's active document.
    /// </summary>
    public bool Active { get; set; }
}
