/*
 * Returns the merged file's path as the reply to a MergeDocumentsRequest, built either from that
 * request or from its ids.
 */
using System;
using System.Runtime.Serialization;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Utilities.NetStandard.Files;
using Newtonsoft.Json;

namespace Lornetec.CompareRunner.Messages;

[Serializable]
[DataContract]
public record MergeResponse : ResponseBase
{
    /// <summary>
    /// Newtonsoft.Json uses this overload when reading the JSON from MergeResponseConverter.
    /// </summary>
    [JsonConstructor]
    public MergeResponse(string requestId, ContextId requestContextId) : base(requestId, requestContextId)
    {
    }

    public MergeResponse(MergeDocumentsRequest request) : base(request)
    {
    }

    [DataMember]
    public required FilePath ResultFilePath { get; init; }
}
