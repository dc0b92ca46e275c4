/*
 * Request record pairing a context id, handed to the base type, with an original file path that
 * every object initializer must set.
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
public record WordOcrRequest : RequestBase
{
    public WordOcrRequest(ContextId ContextId) : base(ContextId)
    {
    }

    [DataMember]
    public required FilePath OriginalFilePath { get; init; }

    /// <summary>
    /// Deconstructs to the context id alone.
    /// </summary>
    public void Deconstruct(out ContextId ContextId)
    {
        ContextId = this.ContextId;
    }
}
