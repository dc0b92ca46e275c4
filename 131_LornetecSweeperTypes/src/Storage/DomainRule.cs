#nullable enable

using System;
using System.Collections.Generic;

namespace Lornetec.Sweeper.Types.Storage {
/// <summary>
/// A single routing rule that maps a set of domains to a cleaning profile.
/// </summary>
public record DomainRule {
    /// <summary>
    /// Each new rule gets a fresh GUID string; a deserialized value replaces it, so ids stay stable
    /// across loads.
    /// </summary>
    public string Id { get; init; } = Guid.NewGuid().ToString();
    public string Name { get; init; } = "";
    public List<string> Domains { get; init; } = new List<string>();
    public string ProfileId { get; init; } = "";
    public bool IsInternal { get; init; }
}
}
