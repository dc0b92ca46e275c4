/*
 * Returns the path of a produced redline workbook and an optional change-list path; it is built
 * either from a request or, during JSON deserialization, through the marked constructor from a
 * request id and context id.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Utilities.NetStandard.Files;
using Newtonsoft.Json;

namespace Lornetec.CompareRunner.Messages;

[Serializable]
[DataContract]
public sealed record ExcelRedlineResponse : ResponseBase
{
    /// <inheritdoc />
    [JsonConstructor]
    public ExcelRedlineResponse(string requestId, ContextId requestContextId) : base(requestId, requestContextId)
    {
    }

    public ExcelRedlineResponse(ExcelRedlineRequest request) : base(request)
    {
    }

    [DataMember]
    public required FilePath ExcelRedlineFilePath { get; init; }

    /// <summary>
    /// Required yet nullable: every initializer must set it, but null is an allowed value.
    /// </summary>
    [DataMember]
    public required FilePath? ExcelChangeListFilePath { get; init; }
}
