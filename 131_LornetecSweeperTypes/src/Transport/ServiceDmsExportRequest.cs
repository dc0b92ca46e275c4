using Newtonsoft.Json;
using System;

namespace Lornetec.Sweeper.Types.Transport;

/// <summary>
/// Request body for exporting a document as a network ServiceUrl.
///
/// Can be a single document (stack is currently not supported).
/// You should always send an array of <see cref="Path" />
/// to be exported.
/// </summary>
[JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
[Serializable]
public record ServiceDmsExportRequest
{
    /// <summary>
    /// The Path to be sent to the service (Required).
    /// It is the same as legacy "WorkerUrl", but we now have
    /// explicitly seperated network transports from local transports.
    /// </summary>
    public string Path { get; set; } = "";

    /// <summary>
    /// Gets or sets the base64-encoded contents of the file to export.
    ///
    /// Exactly one of <see cref="Path"/> or <see cref="Content"/> must be specified.
    /// </summary>
    public string Content { get; set; } = "";

    /// <summary>
    /// Names the exporter to use. The empty default means none was chosen, so callers must set it
    /// themselves because the record gives it no fallback.
    /// </summary>
    public string Exporter { get; set; } = "";
}
