using Lornetec.Metadata.WebHost;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Sweeper.Types.Transport;

/// <summary>
/// Request body for cleaning a document.
///
/// Can be a single document or a stack. You should always send an array of
/// <see cref="Path"/> to be cleaned. This is because you can specify a single value
/// for the <see cref="ProfileId"/> and that will be applied to all files.
/// </summary>
[JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
[Serializable]
public record MetadataCleanRequest : ICleanRequest
{
    /// <summary>
    /// Path to clean; when it is non-empty the Handle is ignored. The empty default means no path
    /// was given.
    /// </summary>
    public string Path { get; set; } = "";

    /// <summary>
    /// Queue upload token from the Sweeper API to clean. If <see cref="Path"/> is specified, <see cref="Handle" /> will be ignored.
    /// </summary>
    public ArtefactHandle Handle { get; set; }

    /// <summary>
    /// If specified, these rules will override anything you have stored on the server.
    ///
    /// These will take the highest precedence. This is so that you can override single
    /// policy values without having to store temporary profiles just for that clean.
    /// </summary>
    public string? ProfileId { get; set; }

    public List<PolicyOverrideDto>? Overrides { get; init; }

    /// <summary>
    /// Starts as an empty resolver so it is never null after construction, even when the JSON omits
    /// it.
    /// </summary>
    public PasswordResolverDto Passwords { get; set; } = new();

   string? ICleanRequest.Handle
   {
      // The interface sees only the raw handle string, and setting it wraps the string in a new
      // ArtefactHandle.
      get => Handle.Value;
      set => Handle = new ArtefactHandle(value);
   }

   List<IPolicyOverrideDto>? ICleanRequest.Overrides
   {
      // Each read builds a new list, so adding to the result does not change Overrides. It is null
      // when Overrides is null.
      get => Overrides?.Cast<IPolicyOverrideDto>().ToList();
      // Overrides is init-only, so it cannot be replaced through the interface.
      set => throw new InvalidOperationException("Use concrete type");
   }
   
   IPasswordResolverDto? ICleanRequest.Passwords
   {
      get => Passwords;
      set => throw new NotSupportedException("Use the concrete Passwords property");
   }
}
