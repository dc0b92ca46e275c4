/*
 * Reports a failed request by carrying the serialized exception chain and an optional user-facing
 * message, built from the failed request or, during JSON deserialization, from its ids.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Newtonsoft.Json;

namespace Lornetec.CompareRunner.Messages;

[Serializable]
[DataContract]
public record ExceptionResponse : ResponseBase
{
    /// <inheritdoc />
    [JsonConstructor]
    public ExceptionResponse(string requestId, ContextId requestContextId): base(requestId, requestContextId)
    {
    }
    
    public ExceptionResponse(RequestBase request) : base(request)
    {
    }
  
    /// <summary>
    /// Full exception details including some useful details like stacktrace 
    /// </summary>
    [DataMember]
    public required ExceptionDto Exception { get; init; }

    /// <summary>
    /// Optional, unlike the required Exception, so it stays null when no friendly text is given.
    /// </summary>
    [DataMember]
    public string? FriendlyErrorMessage { get; init; }
}
