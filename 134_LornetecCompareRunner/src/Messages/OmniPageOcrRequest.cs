/*
 * Request record pairing a context id, handed to the base type, with a required original file
 * path.
 */
using System;
using System.Runtime.Serialization;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareRunner.Messages;

[Serializable]
[DataContract]
public record OmniPageOcrRequest : RequestBase
{
    public OmniPageOcrRequest(ContextId ContextId) : base(ContextId)
    {
    }

    [DataMember]
    public required FilePath OriginalFilePath { get; init; }

    /// <summary>
    /// Lets positional patterns extract only the context id; the file path is left out.
    /// </summary>
    public void Deconstruct(out ContextId ContextId)
    {
        ContextId = this.ContextId;
    }
}
