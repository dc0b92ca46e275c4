using Newtonsoft.Json;
using System;

namespace Lornetec.Sweeper.Types.Transport;

/// <summary>
/// Request body for scan a document as a network ServiceUrl.
///
/// Can be a single document (stack is currently not supported).
/// You should always send an array of <see cref="Path" />
/// to be scanned.
/// </summary>
[JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
[Serializable]
public record ServiceScanRequest
{
    /// <summary>
    /// The Path to be sent to the service (Required).
    /// It is the same as legacy "WorkerUrl", but we now have
    /// explicitly seperated network transports from local transports.
    /// </summary>
    public string Path { get; set; } = "";

    /// <summary>
    /// The optional document content (if known to the caller).
    ///
    /// If you know what the contents base64-encoded file before sending this,
    /// we'd prefer that you send it so that the service doesn't have to
    /// re-download the file.
    ///
    /// However, it is permitted that you send this as an empty string "".
    /// </summary>
    public string Content { get; set; } = "";

    /// <summary>
    /// Passwords for protected dependencies of the scanned document. It defaults to an empty
    /// resolver rather than null, so the service can read it without a null check.
    /// </summary>
    public PasswordResolverDto Passwords { get; set; } = new();
}
