/*
 * Response record holding a required DOCX output path; one constructor builds it from a
 * WordOcrRequest, the other from a request id and context id.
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
public record WordOcrResponse : ResponseBase
{
    /// <summary>
    /// Newtonsoft picks this constructor when deserializing JSON.
    /// </summary>
    [JsonConstructor]
    public WordOcrResponse(string requestId, ContextId requestContextId) : base(requestId, requestContextId)
    {
    }

    public WordOcrResponse(WordOcrRequest request) : base(request)
    {
    }

    [DataMember]
    public required FilePath DocxOutput { get; init; }
}
