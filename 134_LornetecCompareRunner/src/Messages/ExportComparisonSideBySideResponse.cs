using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Newtonsoft.Json;

namespace Lornetec.CompareRunner.Messages;

/// <summary>
/// IR response returning the result of an export comparison with side by side content.
/// Primarily contains the file path for the result.
/// </summary>
[Serializable]
[DataContract]
public record ExportComparisonSideBySideResponse : ResponseBase
{
    /// <inheritdoc />
    [JsonConstructor]
    public ExportComparisonSideBySideResponse(string requestId, ContextId requestContextId) : base(requestId, requestContextId)
    {
    }
    
    /// <summary>
    /// Copies the request's id and context so the side-by-side result reaches the matching caller.
    /// </summary>
    public ExportComparisonSideBySideResponse(ExportComparisonSideBySideRequest request) : base(request)
    {
    }
    
    /// <summary>
    /// Plain string rather than FilePath, and settable after construction, unlike the other
    /// messages' init-only members.
    /// </summary>
    [DataMember]
    public required string ResultFilePath { get; set; }
}
