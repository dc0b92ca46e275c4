/*
 * Answers a DocxComparisonSummaryPageRequest with the path of the file it produced, kept as a
 * plain string rather than a FilePath.
 */
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;

using Newtonsoft.Json;

using System.Runtime.Serialization;

namespace Lornetec.CompareRunner.Messages;

[DataContract]
[Serializable]
public record DocxComparisonSummaryPageResponse : ResponseBase
{
    /// <summary>
    /// Newtonsoft.Json uses this constructor when deserializing, rebuilding the response from the
    /// request id and context id alone and then setting ResultFilePath from the JSON.
    /// </summary>
    [JsonConstructor]
    public DocxComparisonSummaryPageResponse(string requestId,
                                             ContextId requestContextId) :
        base(requestId, requestContextId)
    {
    }
    
    public DocxComparisonSummaryPageResponse(DocxComparisonSummaryPageRequest request) : base(request)
    {
    }

    [DataMember] 
    public required string ResultFilePath { get; init; }
}
