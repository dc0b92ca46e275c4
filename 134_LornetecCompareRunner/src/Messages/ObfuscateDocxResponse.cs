using System;
using System.Runtime.Serialization;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;

namespace Lornetec.CompareRunner.Messages;

/// <summary>
/// This is the message sent when a <see cref="ObfuscateDocxRequest"/> is processed.
/// </summary>
[Serializable]
[DataContract]
#pragma warning restore CA1711 
public sealed record ObfuscateDocxResponse : ResponseBase
{
    /// <summary>
    /// The path to the original <c>.docx</c> file.
    /// </summary>
    [DataMember]
    public required string OriginalFilePath { get; set; }

    /// <summary>
    /// The path to the modified <c>.docx</c> file.
    /// </summary>
    [DataMember]
    public required string ModifiedFilePath { get; set; }

    /// <summary>
    /// Newtonsoft uses this constructor on deserialization, binding requestId and requestContextId
    /// by parameter name; the required paths are then filled from their JSON members.
    /// </summary>
    [Newtonsoft.Json.JsonConstructor]
    public ObfuscateDocxResponse(
        string requestId, ContextId requestContextId) :
        base(requestId, requestContextId) { }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="request"></param>
    public ObfuscateDocxResponse(ObfuscateDocxRequest request) 
        : base(request) { }
}
