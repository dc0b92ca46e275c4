/*
 * Reports update state in JSON: the running and available version strings, the release channel,
 * and flags for a staged update and for one in progress.
 */
using Newtonsoft.Json;

namespace Lornetec.Metadata.WebHost
{
    public interface IUpdateStatus
    {
        [JsonPropertyAttribute("availableVersion", NullValueHandling = NullValueHandling.Ignore)]
        string AvailableVersion
        {
            get;
            set;
        }
        /// <summary>
        /// Wrapped in Nullable so an unknown channel can be null and left out of the output, unlike
        /// the two bool flags below, which are always written.
        /// </summary>
        [JsonPropertyAttribute("currentChannel", NullValueHandling = NullValueHandling.Ignore)]
        System.Nullable<ECleanReleaseChannel> CurrentChannel
        {
            get;
            set;
        }
        [JsonPropertyAttribute("currentVersion", NullValueHandling = NullValueHandling.Ignore)]
        string CurrentVersion
        {
            get;
            set;
        }
        [JsonPropertyAttribute("hasStagedUpdate", NullValueHandling = NullValueHandling.Ignore)]
        bool HasStagedUpdate
        {
            get;
            set;
        }
        [JsonPropertyAttribute("isUpdateInProgress", NullValueHandling = NullValueHandling.Ignore)]
        bool IsUpdateInProgress
        {
            get;
            set;
        }
    }
}
