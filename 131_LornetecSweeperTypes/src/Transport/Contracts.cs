using System;
using System.Collections.Generic;
using Lornetec.Metadata.WebHost;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Sweeper.Types.Transport;

#region Serialisable requests/responses

// Log export request received from a caller.
[Serializable]
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record LogExportRequest : ILogExportRequest
{
    public ELogExportAction Action { get; set; }
    /// <summary>
    /// Starts empty rather than null, so an absent files array still reads as an empty list.
    /// </summary>
    public List<FileDataDto> Files { get; set; } = new List<FileDataDto>();
    List<IFileData> ILogExportRequest.Files
    {
        // Each get builds a new list, so adding to or removing from the result never changes
        // Files.
        get { return this.Files.ConvertAll(f => (IFileData)f); }
        // Setting through the interface always throws, so callers must assign the concrete list.
        set { throw new NotSupportedException("Use the concrete Files property"); }
    }
}

// Stage action response holds the handle for the content just staged
[Serializable]
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record StageResponse
{
    public ArtefactHandle Handle { get; set; }
}

// Stage action request holds the content to be staged
[Serializable]
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record StageRequest
{
    /// <summary>
    /// Both default to empty strings, so a request missing either field deserialises with ""
    /// instead of null.
    /// </summary>
    public string Path { get; set; } = "";
    public string Content { get; set; } = "";
}

#endregion
