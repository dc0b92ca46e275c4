#nullable enable

using System.Collections.Generic;

namespace Lornetec.Sweeper.Types.Storage {
/// <summary>
/// Per-domain cleaning-profile routing rules.
/// </summary>
public record DomainRulesConfig {
    /// <summary>
    /// Defaults to an empty list, so a payload without "rules" still yields zero rules rather than
    /// null.
    /// </summary>
    public List<DomainRule> Rules { get; init; } = new List<DomainRule>();
}
}
