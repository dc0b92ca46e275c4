using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Lornetec.Metadata.WebHost;

namespace Lornetec.Sweeper.Types.Transport;

[Serializable]
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record ProfileCollectionDto : IProfileCollectionDto
{
    /// <summary>
    ///     The ID of the preferred (default) user profile.
    /// </summary>
    public string DefaultProfileId { get; set; } = string.Empty;

    /// <summary>
    ///     The list of all preconfigured user profiles.
    /// </summary>
    public List<ProfileDto> Profiles { get; set; } = [];

    /// <summary>
    /// The interface view is a new list on every read, so adding to it leaves Profiles unchanged.
    /// </summary>
    List<IProfileDto> IProfileCollectionDto.Profiles
    {
        get => Profiles.ConvertAll(p => (IProfileDto)p);
        // Setting through the interface always throws; assign the concrete list instead.
        set => throw new NotSupportedException("Use the concrete Profiles property");
    }
}
