using System;
using Newtonsoft.Json;

#nullable enable

namespace Lornetec.Sweeper.UI.Ipc;

/// <summary>
/// UI → host answer to
/// <see cref="ResolveProfileRequestDto"/>: the resolved policy
/// SelectionProfile id (null = use the default), the resolution's
/// display name, a human-readable reason, whether a fallback was used,
/// and the name of the matching rule.
/// </summary>
[Serializable]
[JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
internal sealed record ResolveProfileResultDto(string? ProfileId, string? ProfileName, string? Reason, bool Fallback, string? RuleName);
