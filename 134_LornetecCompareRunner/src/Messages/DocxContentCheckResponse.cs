/*
 * Returns the content of the docx named in a DocxContentCheckRequest as a single string.
 */
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;

using Newtonsoft.Json;

using System.Runtime.Serialization;

namespace Lornetec.CompareRunner.Messages;

[DataContract]
[Serializable]
public record DocxContentCheckResponse : ResponseBase
{
    [JsonConstructor] 
    public DocxContentCheckResponse(string requestId,
                                    ContextId requestContextId) :
        base(requestId, requestContextId)
    {
    }
    
    public DocxContentCheckResponse(DocxContentCheckRequest request) : base(request)
    {
    }

    /// <summary>
    /// Unlike the other data members of these messages, this one has a public setter, so it can
    /// still change after construction.
    /// </summary>
    [DataMember] 
    public required string DocumentContent { get; set; }
}
