using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Sweeper.Types.Transport;

/// <summary>
/// Maps a named group of domains to one profile; every string member defaults to empty, never null.
/// </summary>
[Serializable]
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record DomainRuleDto
{
    /// <summary>
    /// Unique identifier for the domain rule.
    /// </summary>
    public string Id { get; set; } = "";

    /// <summary>
    /// Human-readable name for the domain rule.
    /// </summary>
    public string Name { get; set; } = "";

    /// <summary>
    /// List of domains that are considered part of the domain rule.
    /// </summary>
    public List<string> Domains { get; set; } = new();

    /// <summary>
    /// Identifier of the profile associated with this domain rule.
    /// </summary>
    public string ProfileId { get; set; } = "";

    /// <summary>
    /// Specifies whether the matched domain is an internal host.
    /// </summary>
    public bool IsInternal { get; set; }
}
