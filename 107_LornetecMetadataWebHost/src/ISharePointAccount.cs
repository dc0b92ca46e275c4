/*
 * Describes one SharePoint account as exchanged in JSON. It holds account and tenant identifiers,
 * a tenant display name, the username, and a validity state with a text reason. Each string
 * property is left out of the output when null.
 */
using Newtonsoft.Json;

namespace Lornetec.Metadata.WebHost
{
    public interface ISharePointAccount
    {
        [JsonPropertyAttribute("homeAccountId", NullValueHandling = NullValueHandling.Ignore)]
        string HomeAccountId
        {
            get;
            set;
        }
        /// <summary>
        /// The check time is held as a plain string rather than a DateTime, so its format is
        /// whatever the writer supplies; nothing here parses it.
        /// </summary>
        [JsonPropertyAttribute("lastCheckedUtc", NullValueHandling = NullValueHandling.Ignore)]
        string LastCheckedUtc
        {
            get;
            set;
        }
        [JsonPropertyAttribute("tenantDisplay", NullValueHandling = NullValueHandling.Ignore)]
        string TenantDisplay
        {
            get;
            set;
        }
        [JsonPropertyAttribute("tenantId", NullValueHandling = NullValueHandling.Ignore)]
        string TenantId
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
        /// <summary>
        /// Validity is an enum value and so is always written, while ValidityReason is the
        /// companion text that disappears when null.
        /// </summary>
        [JsonPropertyAttribute("validity", NullValueHandling = NullValueHandling.Ignore)]
        ESharePointAccountValidity Validity
        {
            get;
            set;
        }
        [JsonPropertyAttribute("validityReason", NullValueHandling = NullValueHandling.Ignore)]
        string ValidityReason
        {
            get;
            set;
        }
    }
}
