/*
 * Request record asking to highlight the changes from a changes file on an original PDF, for one
 * side.
 */
namespace Lornetec.CompareRunner.Messages;

using System;
using System.Runtime.Serialization;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Utilities.NetStandard.Files;

[Serializable]
[DataContract]
public record HighlightPdfRequest(ContextId ContextId) : RequestBase(ContextId)
{
    [DataMember]
    public required FilePath ChangesFile { get; init; }

    [DataMember]
    public required FilePath OriginalPdf { get; init; }

    /// <summary>
    /// Side is a free string. LEFT and RIGHT give the expected values, but nothing here enforces
    /// them.
    /// </summary>
    [DataMember]
    public required string Side { get; init; }

    /// <summary>
    /// These are constants rather than data members, so they are never serialized with the request.
    /// </summary>
    public const string LEFT = "Left";
    public const string RIGHT = "Right";
}
