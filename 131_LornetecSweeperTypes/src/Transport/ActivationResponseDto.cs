/*
 * Immutable record reporting whether an activation succeeded, with optional error text for
 * callers.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Sweeper.Types.Transport;

/// <summary>
/// JSON names are camelCase, so IsSuccess serialises as isSuccess.
/// </summary>
[Serializable]
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public sealed record ActivationResponseDto
{
    public bool IsSuccess { get; init; }
    public string? ErrorMessage { get; init; }
    public string? FriendlyErrorMessage { get; init; }
    public string? ErrorType { get; init; }
}
