/*
 * Response record holding the path of a DOCX output, built either from its request or, during JSON
 * deserialization, from a request id and context id.
 */
using System;
using System.Runtime.Serialization;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Files;
using Newtonsoft.Json;

namespace Lornetec.CompareRunner.Messages;

[Serializable]
[DataContract]
public record OmniPageOcrResponse : ResponseBase
{
    /// <summary>
    /// Newtonsoft uses this constructor when reading JSON.
    /// </summary>
    [JsonConstructor]
    public OmniPageOcrResponse(string requestId, ContextId requestContextId) : base(requestId, requestContextId)
    {
    }

    public OmniPageOcrResponse(OmniPageOcrRequest request) : base(request)
    {
    }

    [DataMember]
    public required FilePath DocxOutput { get; init; }
}
