using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Sweeper.Types.Transport;

/// <summary>
/// Root of the domain-rules configuration; Rules starts empty, never null.
/// </summary>
[Serializable]
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record DomainRulesConfigDto
{
    /// <summary>
    /// List of domain rule objects defined in the configuration.
    /// </summary>
    public List<DomainRuleDto> Rules { get; set; } = new();
}
