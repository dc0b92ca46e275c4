namespace Lornetec.Sweeper.Types.Transport;

/// <summary>
/// Lists exported files containing MIP content, for the user to confirm their removal.
/// </summary>
[Serializable]
[Newtonsoft.Json.JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
public record MipRemovalConfirmationDto
{
    /// <summary>
    /// Paths of the exported files that contain MIP content
    /// </summary>
    public List<string> Files { get; set; } = [];
}
