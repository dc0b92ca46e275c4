/*
 * Stored form of one profile, read and written with camel-case JSON names; absent fields keep
 * their defaults, so a missing rules list stays empty.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Sweeper.Types.Storage;

[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record ProfileStorageDtoV1
{
    /// <summary>
    /// Left null when absent; the migrator then treats the profile as version 1.
    /// </summary>
    public int? Version { get; set; }

    public string Id { get; set; } = "";

    public string Name { get; set; } = "";

    public string? Type { get; set; } = "";

    public string? Created { get; set; }

    public string? Updated { get; set; }

    public List<PolicyRuleStorageDtoV1> Rules { get; set; } = [];
}
