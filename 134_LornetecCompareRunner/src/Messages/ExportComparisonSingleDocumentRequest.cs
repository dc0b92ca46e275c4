/*
 * Request record asking to export a comparison as one document, from the right-side original file
 * and a changes file, within a context.
 */
namespace Lornetec.CompareRunner.Messages;

using System;
using System.Runtime.Serialization;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Utilities.NetStandard.Files;

[Serializable]
[DataContract]
public record ExportComparisonSingleDocumentRequest(ContextId ContextId) : RequestBase(ContextId)
{
    [DataMember]
    public required FilePath OriginalRightFile { get; init; }

    [DataMember]
    public required FilePath ChangesFile { get; init; }

    /// <summary>
    /// Defaults to true, so an initializer that leaves this out still asks for the cover page
    /// option.
    /// </summary>
    [DataMember]
    public bool IncludeCoverPageOption { get; init; } = true;
}
