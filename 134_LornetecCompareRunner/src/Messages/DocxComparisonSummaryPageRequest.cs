/*
 * Asks for a summary page built from an already computed DocxComparisonSummary and the
 * RedlineSettings, with every property marked for data-contract serialization.
 */
using Lornetec.Culture;
using Lornetec.Culture.il8n;
using Lornetec.Docx.Common.Settings;
using Lornetec.Docx.Processor.SummaryStatistics;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;

using System.Runtime.Serialization;

namespace Lornetec.CompareRunner.Messages;

[DataContract]
[Serializable]
public record DocxComparisonSummaryPageRequest : RequestBase
{
    public DocxComparisonSummaryPageRequest(ContextId ContextId) : base(ContextId)
    {
        // Taken from CultureManager when the request is constructed, so the sender's current
        // culture travels with the request unless an object initializer sets Culture.
        Culture = CultureManager.CurrentCulture;
    }

    [DataMember] 
    public required DocxComparisonSummary Summary { get; init; } 

    [DataMember] 
    public required RedlineSettings RedlineSettings { get; init; } 
    
    [DataMember] 
    public SupportedCulture Culture { get; init; } 

    public void Deconstruct(out ContextId ContextId)
    {
        ContextId = base.ContextId;
    }
}
