/*
 * Request and reply pair for reading one file's metadata, returned as values keyed by MetadataKey.
 * Newtonsoft.Json rebuilds the reply through its JsonConstructor overload, while a handler builds
 * it from the request.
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
public record DocumentMetadataRequest : RequestBase
{
    public DocumentMetadataRequest(ContextId ContextId)
        : base(ContextId)
    {
    }

    [DataMember]
    public required FilePath FilePath { get; init; }
}

[Serializable]
[DataContract]
public record DocumentMetadataResponse : ResponseBase
{
    [JsonConstructor]
    public DocumentMetadataResponse(string requestId, ContextId requestContextId)
        : base(requestId, requestContextId)
    {
    }

    public DocumentMetadataResponse(DocumentMetadataRequest request)
        : base(request)
    {
    }

    /// <summary>
    /// Being a dictionary, each key appears at most once. Required, so it must be set even when it
    /// is empty.
    /// </summary>
    [DataMember]
    public required Dictionary<MetadataKey, string> Metadata { get; init; }
}
