using System;
using Newtonsoft.Json;

namespace Lornetec.CompareTool.Profiles.Serialization
{
    /// <summary>
    /// Represents the version number of the profiles.
    /// </summary>
    [Serializable]
    [JsonObject]
    public class ProfilesVersion : IProfilesVersion
    {
        /// <summary>
        /// Version number for the current version of the profiles.
        /// </summary>
        [JsonProperty("Version")]
        public int Version { get; set; }
    }
}
