using System;

namespace Lornetec.Sweeper.Types.Transport;

/// <summary>
/// Response from Service after performing a Clean operation.
/// This contains important information that is provided to the client.
/// </summary>
[Newtonsoft.Json.JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
[Serializable]
public record MetadataCleanResponse
{
    /// <summary>
    /// Report on what was removed.
    ///
    /// Sent to the caller so that their application knows specifics on what was
    /// identified and removed from their file. JSON specification for this
    /// object is available on the CleanList endpoint.
    /// </summary>
    public CleaningReportDto Report { get; init; } = new();

    /// <summary>
    /// Base64 encoded file contents.
    /// </summary>
    /// <remarks>Although an empty string should be unusual.</remarks>
    public string Content { get; init; } = "";

    /// <summary>
    /// A flag indicating whether the document contains tracked changes.
    /// </summary>
    public bool HasTrackedChanges { get; init; }

    /// <summary>
    /// A flag indicating whether the document contains comments.
    /// </summary>
    public bool HasComments { get; init; }

    /// <summary>
    /// If a client requested the original file token (<see cref="ServiceCleanRequest.WantOriginToken"/>),
    /// then the server will populate this field if it uploaded the original document. This token
    /// references the uploaded <see cref="Content"/>.
    ///
    /// The client can use <see cref="OriginToken"/> to download the original file.
    /// </summary>
    public string? OriginToken { get; init; }
}
