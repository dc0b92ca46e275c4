/*
 * Reports SharePoint integration state in JSON. It covers whether it is connected and enabled,
 * whether the enabled flag may be changed, the username, and how many accounts exist.
 */
using Newtonsoft.Json;

namespace Lornetec.Metadata.WebHost
{
    public interface ISharePointStatus
    {
        /// <summary>
        /// Nullable so the count can be absent: when null, the key is omitted from the output, and
        /// the double type lets fractional JSON numbers bind.
        /// </summary>
        [JsonPropertyAttribute("accountCount", NullValueHandling = NullValueHandling.Ignore)]
        System.Nullable<double> AccountCount
        {
            get;
            set;
        }
        [JsonPropertyAttribute("connected", NullValueHandling = NullValueHandling.Ignore)]
        bool Connected
        {
            get;
            set;
        }
        [JsonPropertyAttribute("enabled", NullValueHandling = NullValueHandling.Ignore)]
        bool Enabled
        {
            get;
            set;
        }
        [JsonPropertyAttribute("enabledEditable", NullValueHandling = NullValueHandling.Ignore)]
        bool EnabledEditable
        {
            get;
            set;
        }
        [JsonPropertyAttribute("username", NullValueHandling = NullValueHandling.Ignore)]
        string Username
        {
            get;
            set;
        }
    }
}
