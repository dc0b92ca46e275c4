/*
 * Answers a structure compatibility request with whether the two PDFs are compatible and whether
 * the left or the right one should be stripped.
 */
using System.Runtime.Serialization;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Newtonsoft.Json;

namespace Lornetec.CompareRunner.Messages;

[DataContract]
[Serializable]
public record PdfStructureCompatibilityResponse : ResponseBase
{
    [JsonConstructor]
    public PdfStructureCompatibilityResponse(string requestId, ContextId requestContextId) : base(requestId, requestContextId)
    {
    }

    /// <summary>
    /// Used by code that holds the originating request; the constructor marked JsonConstructor is
    /// the one chosen when deserializing with Newtonsoft.Json.
    /// </summary>
    public PdfStructureCompatibilityResponse(PdfStructureCompatibilityRequest request) : base(request)
    {
    }

    [DataMember]
    public required bool AreCompatible { get; init; }

    [DataMember]
    public required bool ShouldStripLeft { get; init; }

    [DataMember]
    public required bool ShouldStripRight { get; init; }
}
