using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Lornetec.Sweeper.Types.Transport;

/// <summary>
/// Request body for cleaning a document as a network ServiceUrl.
///
/// Can be a single document (stack is currently not supported).
/// You should always send an array of <see cref="Path" />
/// to be cleaned.
/// </summary>
[JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
[Serializable]
public record ServiceCleanRequest
{
    /// <summary>
    /// The Path to be sent to the service (Required).
    /// It is the same as legacy "WorkerUrl", but we now have
    /// explicitly seperated network transports from local transports.
    /// </summary>
    public string Path { get; set; } = "";

    /// <summary>
    /// Gets or sets the base64-encoded contents of the file to clean.
    /// 
    /// Exactly one of <see cref="Path"/> or <see cref="Content"/> must be specified.
    /// </summary>
    public string Content { get; set; } = "";

    /// <summary>
    /// The optional Queue upload handle from Sweeper API to download. If specified, <see cref="Path" /> will be ignored.
    /// </summary>
    public string? OriginToken { get; set; }

    /// <summary>
    /// True if the client would like the remote scan worker to return the origin token
    /// for the Path specified. The remote server can choose to ignore this value and return
    /// a null handle.
    /// </summary>
    public bool WantOriginToken { get; set; }

    /// <summary>
    /// Gets or sets the identifier of the Sweeper policy profile used to configure cleaning behavior (such as reporting approach and change detection modes).
    /// </summary>
    /// <value>The string identifier of the policy profile to use for document cleaning. Can be null to use the default profile.</value>
    public string? ProfileId { get; set; }

    /// <summary>
    /// If specified, these rules will override anything you have stored on the server.
    ///
    /// These will take the highest precedence. This is so that you can override single
    /// policy values without having to store temporary profiles just for that clean.
    /// </summary>
    public List<PolicyOverrideDto>? Overrides { get; init; }

    /// <summary>
    /// Password resolver for dependencies of the document being cleaned.
    /// 
    /// This is where you pass the passwords for external reference documents
    /// from your application to Sweeper.
    /// </summary>
    /// <remarks>
    /// For example, if you are cleaning a Word document with VBA macros,
    /// or a Presentation with embedded Shows, you may need to send
    /// the password for those dependencies.
    /// </remarks>
    public PasswordResolverDto Passwords { get; set; } = new();
}
