/*
 * Response record for the page filter, returning the written output path as a plain string rather
 * than a FilePath.
 */
namespace Lornetec.CompareRunner.Messages;

using System;
using System.Runtime.Serialization;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Newtonsoft.Json;

[Serializable]
[DataContract]
public record FilterPdfPagesResponse : ResponseBase
{
    [DataMember]
    public required string OutputPath { get; set; }

    /// <summary>
    /// Newtonsoft.Json uses this constructor to deserialize the response.
    /// </summary>
    [JsonConstructor]
    public FilterPdfPagesResponse(string requestId, ContextId requestContextId)
        : base(requestId, requestContextId)
    {
    }

    /// <summary>
    /// Built from the handled request. OutputPath is required, so it must still be set in the
    /// initializer.
    /// </summary>
    public FilterPdfPagesResponse(FilterPdfPagesRequest request) : base(request)
    {
    }
}
