/*
 * Add-in settings as sent in JSON: two bool switches, two enum modes, a profile id string and a
 * nested send-gate configuration. The bools and enums are non-nullable, so they are always
 * written, while NoRecipientsProfileId and SendGate are omitted when null.
 */
using Newtonsoft.Json;

namespace Lornetec.Metadata.WebHost
{
    public interface IAddInSettingsDto
    {
        [JsonProperty(@"allowProfileOverride", NullValueHandling = NullValueHandling.Ignore)]
        bool AllowProfileOverride { get; set; }
        [JsonProperty(@"attachmentSummaryFormat", NullValueHandling = NullValueHandling.Ignore)]
        EAddInSettingsDtoAttachmentSummaryFormat AttachmentSummaryFormat { get; set; }
        [JsonProperty(@"emailRecipientChecking", NullValueHandling = NullValueHandling.Ignore)]
        bool EmailRecipientChecking { get; set; }
        [JsonProperty(@"newOutlookMode", NullValueHandling = NullValueHandling.Ignore)]
        EAddInSettingsDtoNewOutlookMode NewOutlookMode { get; set; }
        [JsonProperty(@"noRecipientsProfileId", NullValueHandling = NullValueHandling.Ignore)]
        string NoRecipientsProfileId { get; set; }
        [JsonProperty(@"sendGate", NullValueHandling = NullValueHandling.Ignore)]
        ISendGateConfigDto SendGate { get; set; }
    }
}
