/*
 * Replies to a PDF conversion request with the path of the produced PDF; because that path is
 * required, every creator must set it in the initializer.
 */
using System.Runtime.Serialization;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Utilities.NetStandard.Files;
using Newtonsoft.Json;

namespace Lornetec.CompareRunner.Messages;

[DataContract]
[Serializable]
public record PdfConversionResponse : ResponseBase
{
    /// <summary>
    /// Newtonsoft.Json builds the response through this constructor from the serialized request id
    /// and context id.
    /// </summary>
    [JsonConstructor]
    public PdfConversionResponse(string requestId, ContextId requestContextId) : base(requestId, requestContextId)
    {
    }

    public PdfConversionResponse(PdfConversionRequest request) : base(request)
    {
    }

    [DataMember]
    public required FilePath OutputPdfPath { get; init; }
}
