/*
 * Response record for PDF highlighting, returning the path of the highlighted result as a string.
 */
using System;
using System.Runtime.Serialization;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;

using Newtonsoft.Json;

namespace Lornetec.CompareRunner.Messages;

[Serializable]
[DataContract]
public record HighlightPdfResponse : ResponseBase
{
    [DataMember]
    public required string ResultFilePath { get; set; }

    /// <summary>
    /// Newtonsoft.Json uses this constructor to rebuild the response from its serialized ids.
    /// </summary>
    [JsonConstructor]
    public HighlightPdfResponse(string requestId, ContextId requestContextId)
        : base(requestId, requestContextId)
    {
    }

    /// <summary>
    /// Created from the handled request. ResultFilePath is required, so it must still be set in the
    /// initializer.
    /// </summary>
    public HighlightPdfResponse(HighlightPdfRequest request) : base(request)
    {
    }
}
