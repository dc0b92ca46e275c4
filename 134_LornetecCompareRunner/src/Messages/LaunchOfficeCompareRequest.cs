/*
 * Request record asking to start an Office compare of an original file against a revised file,
 * within a context.
 */
namespace Lornetec.CompareRunner.Messages;

using System;
using System.Runtime.Serialization;

using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Utilities.NetStandard.Files;

[Serializable]
[DataContract]
public record LaunchOfficeCompareRequest(ContextId ContextId) : RequestBase(ContextId)
{
    /// <summary>
    /// Both paths are required, so a request cannot be initialized without them.
    /// </summary>
    [DataMember]
    public required FilePath OriginalFilePath { get; init; }

    [DataMember]
    public required FilePath RevisedFilePath { get; init; }
}
