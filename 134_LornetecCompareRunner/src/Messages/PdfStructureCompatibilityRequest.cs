/*
 * Asks whether two PDFs, given by left and right paths, are compatible in structure; both paths
 * are required, so an initializer must set them.
 */
using System.Runtime.Serialization;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareRunner.Messages;

[DataContract]
[Serializable]
public record PdfStructureCompatibilityRequest : RequestBase
{
    public PdfStructureCompatibilityRequest(ContextId ContextId) : base(ContextId)
    {
    }

    [DataMember]
    public required FilePath LeftPdfPath { get; init; }

    [DataMember]
    public required FilePath RightPdfPath { get; init; }
}
