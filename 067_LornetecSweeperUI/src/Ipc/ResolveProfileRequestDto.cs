using System;
using Newtonsoft.Json;

#nullable enable

namespace Lornetec.Sweeper.UI.Ipc;

/// <summary>
/// Host → UI hook: resolve the policy SelectionProfile for a just-
/// finished native scan's recipients + sender domain. The UI answers
/// with a <see cref="ResolveProfileResultDto"/>.
/// </summary>
[Serializable]
[JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
internal sealed record ResolveProfileRequestDto
{
    /// <summary>
    /// The recipient email addresses the file was scanned for, and the
    /// sender domain.
    /// </summary>
    public string[] Recipients { get; set; }
    /// <summary>
    /// Unlike the scan request, neither property has a default, so a message that omits a field
    /// leaves it null.
    /// </summary>
    public string SenderDomain { get; set; }
}
