/*
 * Answers a DocxRedlineBaseRequest with the FilePath of the redline base file that was produced.
 */
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Utilities.NetStandard.Files;

using Newtonsoft.Json;

using System.Runtime.Serialization;

namespace Lornetec.CompareRunner.Messages;

[DataContract]
[Serializable]
public sealed record DocxRedlineBaseResponse : ResponseBase
{
    /// <summary>
    /// Newtonsoft.Json calls this constructor during deserialization with only the request id and
    /// context id, then sets RedlineBaseFilePath from the JSON data.
    /// </summary>
    [JsonConstructor]
    public DocxRedlineBaseResponse(string requestId,
                                   ContextId requestContextId) :
        base(requestId, requestContextId)
    {
    }
    
    public DocxRedlineBaseResponse(DocxRedlineBaseRequest request) : base(request)
    {
    }
    
    [DataMember]
    public required FilePath RedlineBaseFilePath { get; init; }
}
