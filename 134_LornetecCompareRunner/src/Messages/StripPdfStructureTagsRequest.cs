using System.Runtime.Serialization;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareRunner.Messages;

/// <summary>
/// Carries only the context id and one input path; the request id and context handling come from
/// RequestBase.
/// </summary>
[Serializable]
[DataContract]
/// <summary>
/// Message type for requesting removal of structure tags from PDFs.
/// </summary>
public record StripPdfStructureTagsRequest(ContextId ContextId)
    : RequestBase(ContextId)
{
    /// <inheritdoc cref="InputPdfPath"/>
    private readonly FilePath _InputPdfPath;

    /// <summary>
    /// Gets the path of the PDF from which to strip structure tags.
    /// </summary>
    [DataMember]
    public required FilePath InputPdfPath
    {
        // The backing field is read-only, so the path is fixed once the object is initialised.
        get => _InputPdfPath;
        init => _InputPdfPath = value;
    }
}
