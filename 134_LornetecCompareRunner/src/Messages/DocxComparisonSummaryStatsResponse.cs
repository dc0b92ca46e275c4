/*
 * Returns the DocxComparisonSummary computed for a DocxComparisonSummaryStatsRequest, the same
 * type that DocxComparisonSummaryPageRequest.Summary carries.
 */
using Lornetec.Docx.Processor.SummaryStatistics;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Newtonsoft.Json;

using System.Runtime.Serialization;

namespace Lornetec.CompareRunner.Messages;

[DataContract]
[Serializable]
public record DocxComparisonSummaryStatsResponse : ResponseBase
{
    [JsonConstructor]
    public DocxComparisonSummaryStatsResponse(string requestId,
                                              ContextId requestContextId) :
        base(requestId, requestContextId)
    {
    }
    
    /// <summary>
    /// Used when answering a request object directly: the whole request goes to ResponseBase
    /// instead of a separate id and context id.
    /// </summary>
    public DocxComparisonSummaryStatsResponse(DocxComparisonSummaryStatsRequest request) : base(request)
    {
    }

    [DataMember] public required DocxComparisonSummary SummaryStatistics { get; init; }
}
