/*
 * Reply to a ConversionRequest carrying the converted file's path. Newtonsoft.Json deserializes
 * through the JsonConstructor overload, and code answering a request uses the overload taking it.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Utilities.NetStandard.Files;
using JsonConstructorAttribute = Newtonsoft.Json.JsonConstructorAttribute;

namespace Lornetec.CompareRunner.Messages;

[Serializable]
[DataContract]
public record ConversionResponse : ResponseBase
{
    [JsonConstructor]
    public ConversionResponse(string requestId, ContextId requestContextId) 
        : base(requestId, requestContextId)
    {
    }

    public ConversionResponse(ConversionRequest request)
        : base(request)
    {
    }

    [DataMember]
    public required FilePath OutputFilePath { get; init; }
}
