using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Newtonsoft.Json;

namespace Lornetec.CompareRunner.Messages;

/// <summary>
/// Returns a single permission flag for the product named by the request context.
/// </summary>
[Serializable]
[DataContract]
/// <summary>
/// Message containing whether the requesting product has permission to override the CompareTool's global Word settings.
/// </summary>
public record WordSettingsOverrideCheckResponse : ResponseBase
{
    /// <inheritdoc cref="CanOverrideWordSettings"/>
    private readonly bool _CanOverrideWordSettings;

    /// <summary>
    /// Used when deserialising, where only the raw ids are at hand.
    /// </summary>
    [JsonConstructor]
    public WordSettingsOverrideCheckResponse(string requestId, ContextId requestContextId)
        : base(requestId, requestContextId)
    {
        // Needed for deserialization
    }

    /// <summary>
    /// Copies the request identifiers so the answer can be matched to its request.
    /// </summary>
    public WordSettingsOverrideCheckResponse(WordSettingsOverrideCheckRequest request)
        : base(request)
    {
    }

    /// <summary>
    /// Gets a value indicating whether the requesting product can override the CompareTool's global Word settings.
    /// </summary>
    [DataMember]
    public bool CanOverrideWordSettings
    {
        // Unset means false, so permission is denied unless it is set explicitly.
        get => _CanOverrideWordSettings;
        init => _CanOverrideWordSettings = value;
    }
}
