using System.Runtime.Serialization;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Utilities.NetStandard.Files;
using Newtonsoft.Json;

namespace Lornetec.CompareRunner.Messages;

/// <summary>
/// Built from a request so the request id and context id travel back with the output path.
/// </summary>
[Serializable]
[DataContract]
/// <summary>
/// Message containing the result of removing structure tags from the PDF.
/// </summary>
public record StripPdfStructureTagsResponse : ResponseBase
{
    /// <inheritdoc cref="OutputPdfPath"/>
    private readonly FilePath _OutputPdfPath;

    /// <summary>
    /// Deserialisers use this constructor, supplying the ids directly because no request object is
    /// available.
    /// </summary>
    [JsonConstructor]
    public StripPdfStructureTagsResponse(string requestId, ContextId requestContextId)
        : base(requestId, requestContextId)
    {
        // Needed for deserialization.
    }

    /// <summary>
    /// Copies the identifiers from the request so the caller can match this response to it.
    /// </summary>
    public StripPdfStructureTagsResponse(StripPdfStructureTagsRequest request)
        : base(request)
    {
    }

    /// <summary>
    /// Gets the path of the PDF that has had its structure tags removed.
    /// </summary>
    [DataMember]
    public required FilePath OutputPdfPath
    {
        // Required, so every constructed response names an output file.
        get => _OutputPdfPath;
        init => _OutputPdfPath = value;
    }
}
