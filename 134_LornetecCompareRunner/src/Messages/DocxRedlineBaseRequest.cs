/*
 * Asks for a redline base from the revision docx at DocxRevisionFilePath, shaped by
 * RedlineSettings; DocxRedlineBaseResponse returns the path of the resulting file.
 */
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Docx.Common.Settings;

using System.Runtime.Serialization;

namespace Lornetec.CompareRunner.Messages;

/// <summary>
/// Sealed, unlike the summary and content-check requests, so no other record can derive from it.
/// </summary>
[DataContract]
[Serializable]
public sealed record DocxRedlineBaseRequest : RequestBase
{
    public DocxRedlineBaseRequest(ContextId ContextId) : base (ContextId)
    {
    }
    
    [DataMember]
    public required FilePath DocxRevisionFilePath { get; init; }
    
    [DataMember]
    public required RedlineSettings RedlineSettings { get; init; }

    public void Deconstruct(out ContextId ContextId)
    {
        ContextId = base.ContextId;
    }
}
