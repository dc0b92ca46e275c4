/*
 * Asks for summary statistics of one revision docx, naming the left and right files as FileName
 * values for display; DocxComparisonSummaryStatsResponse returns the resulting
 * DocxComparisonSummary.
 */
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Utilities.NetStandard.Files;

using System.Runtime.Serialization;

namespace Lornetec.CompareRunner.Messages;

[DataContract]
[Serializable]
public record DocxComparisonSummaryStatsRequest : RequestBase
{
    public DocxComparisonSummaryStatsRequest(ContextId ContextId) : base(ContextId)
    {
    }
    
    [DataMember] 
    public required FilePath DocxRevisionFile { get; init; }
    
    [DataMember]
    public required FileName LeftFileDisplayName { get; init; }
    
    [DataMember]
    public required FileName RightFileDisplayName { get; init; }

    /// <summary>
    /// Exposes the inherited ContextId so the request can be deconstructed into it.
    /// </summary>
    public void Deconstruct(out ContextId ContextId)
    {
        ContextId = base.ContextId;
    }
}
