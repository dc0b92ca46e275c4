/*
 * Response record for the Office compare launch. It adds no data of its own, so the reply carries
 * only what ResponseBase holds.
 */
namespace Lornetec.CompareRunner.Messages;

using System;
using System.Runtime.Serialization;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Newtonsoft.Json;

[Serializable]
[DataContract]
public record LaunchOfficeCompareResponse : ResponseBase
{
    /// <summary>
    /// Newtonsoft.Json uses this constructor when deserializing the response.
    /// </summary>
    [JsonConstructor]
    public LaunchOfficeCompareResponse(string requestId, ContextId requestContextId)
        : base(requestId, requestContextId)
    {
    }

    /// <summary>
    /// Builds the reply directly from the handled request.
    /// </summary>
    public LaunchOfficeCompareResponse(LaunchOfficeCompareRequest request) : base(request)
    {
    }
}
