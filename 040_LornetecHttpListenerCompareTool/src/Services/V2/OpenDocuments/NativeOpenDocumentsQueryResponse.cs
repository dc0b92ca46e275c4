using System;

namespace Lornetec.HttpListener.CompareTool.Services.V2.OpenDocuments;

/// <summary>
/// Wire form of a native open documents query reply.
/// </summary>
internal sealed class NativeOpenDocumentsQueryResponse
{
    /// <summary>
    /// Arrays default to empty so a reply missing these fields deserialises to "nothing found"
    /// rather than null.
    /// </summary>
    public NativeOpenDocument[] Documents { get; set; } = Array.Empty<NativeOpenDocument>();

    public string[] HostsEnumerated { get; set; } = Array.Empty<string>();

    /// <summary>
    /// Kept as text; nothing here turns it into a DateTime.
    /// </summary>
    public string TakenAtUtc { get; set; }
}
