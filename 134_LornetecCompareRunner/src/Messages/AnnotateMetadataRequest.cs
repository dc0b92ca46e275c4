/*
 * Defines the serializable request and response messages for an operation on two input files, an
 * original and a modified one. The request carries a context id, a version string, each file's
 * display name and optional version, both source paths and a destination path. Create builds the
 * request from IInputFile objects, and GetFileInfo reduces each file to an InputFileInfo. The
 * response only echoes the request's identifiers through ResponseBase.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Dms.InputFile;
using Lornetec.Utilities.NetStandard.Files;
using Newtonsoft.Json;

namespace Lornetec.CompareRunner.Messages;

[Serializable]
[DataContract]
public record InputFileInfo([property: DataMember] FileName FileName, [property: DataMember] string Version);

[Serializable]
[DataContract]
public record AnnotateMetadataRequest (ContextId ContextId) : RequestBase(ContextId)
{
    [DataMember]
    public required string Version;

    [DataMember]
    public required InputFileInfo Original { get; init; }
    
    [DataMember]
    public required FilePath OriginalPath { get; init; }

    [DataMember]
    public required InputFileInfo Modified { get; init; }
    
    [DataMember]
    public required FilePath ModifiedPath { get; init; }

    [DataMember]
    public required FilePath DestPath { get; init; }

    public static AnnotateMetadataRequest Create(
        ContextId contextId,
        string version,
        IInputFile original,
        FilePath originalPath,
        IInputFile modified,
        FilePath modifiedPath,
        FilePath destPath)
    {
        // All members are required, so the object initializer must set every one of them or the
        // code will not compile.
        return new AnnotateMetadataRequest(contextId)
        {
            Version = version,
            Original = GetFileInfo(original),
            OriginalPath = originalPath,
            Modified = GetFileInfo(modified),
            ModifiedPath = modifiedPath,
            DestPath = destPath
        };
    }

    private static InputFileInfo GetFileInfo(IInputFile input)
    {
        // Only an IDmsInputFile supplies a version; any other input gives null here, so
        // InputFileInfo.Version may be null.
        return new InputFileInfo(input.DisplayFileName, (input as IDmsInputFile)?.Version);
    }
}

[Serializable]
[DataContract]
public sealed record AnnotateMetadataResponse : ResponseBase
{
    /// <summary>
    /// Newtonsoft uses this constructor when deserializing, filling requestId and requestContextId
    /// from the JSON.
    /// </summary>
    [JsonConstructor]
    public AnnotateMetadataResponse(string requestId, ContextId requestContextId) :
        base(requestId, requestContextId)
    {
    }

    /// <summary>
    /// Builds a reply for a request by handing it to ResponseBase.
    /// </summary>
    public AnnotateMetadataResponse(AnnotateMetadataRequest request): base(request)
    {
    }
}
