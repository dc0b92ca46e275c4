/*
 * Returns the outcome of validating a PDF, with an optional path to a copy of the file and
 * optional metadata keyed by MetadataKey.
 */
using System.Runtime.Serialization;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Utilities.NetStandard.Files;
using Newtonsoft.Json;

namespace Lornetec.CompareRunner.Messages;

[DataContract]
[Serializable]
public record PdfValidationAndMetadataResponse : ResponseBase
{
    [JsonConstructor]
    public PdfValidationAndMetadataResponse(string requestId, ContextId requestContextId) : base(requestId, requestContextId)
    {
    }

    public PdfValidationAndMetadataResponse(PdfValidationAndMetadataRequest request) : base(request)
    {
    }

    [DataMember]
    public required PdfLoadResult Result { get; init; }

    [DataMember]
    public FilePath? PdfFileCopy { get; init; }

    /// <summary>
    /// Null when no metadata is supplied; each MetadataKey can appear at most once because it is a
    /// dictionary key.
    /// </summary>
    [DataMember]
    public Dictionary<MetadataKey, string>? Metadata { get; init; }
}
