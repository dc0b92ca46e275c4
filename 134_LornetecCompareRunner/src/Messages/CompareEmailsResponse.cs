/*
 * Reply to a CompareEmailsRequest that carries the path of the HTML redline produced by the
 * comparison.
 */
namespace Lornetec.CompareRunner.Messages;

using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Files;
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;

[Serializable]
[DataContract]
public record CompareEmailsResponse : ResponseBase
{
    /// <summary>
    /// Used by Json.NET when deserializing, building the response from the request id and context
    /// id alone.
    /// </summary>
    [JsonConstructor]
    public CompareEmailsResponse(string requestId, ContextId requestContextId) : base(requestId, requestContextId)
    {
    }

    public CompareEmailsResponse(CompareEmailsRequest request) : base(request)
    {
    }

    /// <summary>
    /// Points to the temporary HTML file written by CompareEmailsHandler.
    /// </summary>
    [DataMember]
    public required FilePath RevisionHtmlFilePath { get; init; }
}
