/*
 * Asks for the content of one docx file, answered by DocxContentCheckResponse.
 */
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Utilities.NetStandard.Files;

using System.Runtime.Serialization;

namespace Lornetec.CompareRunner.Messages;

[DataContract]
[Serializable]
public record DocxContentCheckRequest : RequestBase
{
    public DocxContentCheckRequest(ContextId ContextId) : base(ContextId)
    {
    }

    /// <summary>
    /// Required, so the compiler rejects any construction whose object initializer does not set it.
    /// </summary>
    [DataMember]
    public required FilePath DocxFilePath { get; init; }

    public void Deconstruct(out ContextId ContextId)
    {
        ContextId = base.ContextId;
    }
}
