/*
 * Holds one bool for each setting key, reusing the five JSON keys of IAddInSettingsDto and adding
 * three sendGate entries. The same key holds an enum or a string there and a bool here,
 * attachmentSummaryFormat for example, so a payload of one shape can't be read as the other. Every
 * property is a plain bool, so all eight are always written.
 */
using Newtonsoft.Json;

namespace Lornetec.Metadata.WebHost
{
    public interface IAddInSettingsEditableDto
    {
        [JsonProperty(@"allowProfileOverride", NullValueHandling = NullValueHandling.Ignore)]
        bool AllowProfileOverride { get; set; }
        [JsonProperty(@"attachmentSummaryFormat", NullValueHandling = NullValueHandling.Ignore)]
        bool AttachmentSummaryFormat { get; set; }
        [JsonProperty(@"emailRecipientChecking", NullValueHandling = NullValueHandling.Ignore)]
        bool EmailRecipientChecking { get; set; }
        [JsonProperty(@"newOutlookMode", NullValueHandling = NullValueHandling.Ignore)]
        bool NewOutlookMode { get; set; }
        [JsonProperty(@"noRecipientsProfileId", NullValueHandling = NullValueHandling.Ignore)]
        bool NoRecipientsProfileId { get; set; }
        [JsonProperty(@"sendGateNotFinishedCleaning", NullValueHandling = NullValueHandling.Ignore)]
        bool SendGateNotFinishedCleaning { get; set; }
        [JsonProperty(@"sendGateTrackedChangesDetected", NullValueHandling = NullValueHandling.Ignore)]
        bool SendGateTrackedChangesDetected { get; set; }
        [JsonProperty(@"sendGateUnsupportedFile", NullValueHandling = NullValueHandling.Ignore)]
        bool SendGateUnsupportedFile { get; set; }
    }
}
