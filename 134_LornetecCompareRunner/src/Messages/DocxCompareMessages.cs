/*
 * Request and reply pair for comparing a left and a right DOCX file. The request adds an optional
 * config and a redline flag, and the reply returns the revision DOCX path. Newtonsoft.Json
 * rebuilds the reply through its JsonConstructor overload, while a handler builds it from the
 * request.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Lornetec.Utilities.NetStandard.Files;
using JsonConstructorAttribute = Newtonsoft.Json.JsonConstructorAttribute;
using ContextId = Lornetec.DesktopCommunicationUtils.ContextId;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Docx.Compare.Config;

namespace Lornetec.CompareRunner.Messages;

[Serializable]
[DataContract]
public record DocxCompareRequest : RequestBase
{
    public DocxCompareRequest(ContextId ContextId)
        : base(ContextId)
    {
    }

    [DataMember]
    public required FilePath LeftDocxFilePath { get; init; }

    [DataMember]
    public required FilePath RightDocxFilePath { get; init; }
    
    /// <summary>
    /// Nullable, so null means no config is sent.
    /// </summary>
    [DataMember]
    public DocxCompareConfig? DocxCompareConfigOverwrite { get; init; }
    
    /// <summary>
    /// Defaults to false when not set.
    /// </summary>
    [DataMember]
    public bool AsRedlineView { get; init; }
}

[Serializable]
[DataContract]
public record DocxCompareResponse : ResponseBase
{
    [JsonConstructor]
    public DocxCompareResponse(string requestId, ContextId requestContextId)
        : base(requestId, requestContextId)
    {
    }

    public DocxCompareResponse(DocxCompareRequest request)
        : base(request)
    {
    }

    [DataMember]
    public required FilePath RevisionDocxFilePath { get; init; }

    /// <summary>
    /// Unlike the required revision path, both source paths may be left null.
    /// </summary>
    [DataMember]
    public FilePath? LeftSourcePath { get; init; }

    [DataMember]
    public FilePath? RightSourcePath { get; init; }
}
