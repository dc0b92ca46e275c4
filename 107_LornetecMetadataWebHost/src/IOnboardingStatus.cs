/*
 * Records two onboarding flags, TermsAccepted and TelemetryAcknowledged; both are plain bools that
 * are always serialized, so an unset flag reads as false.
 */
using Newtonsoft.Json;


namespace Lornetec.Metadata.WebHost
{
    public interface IOnboardingStatus
    {
        //	"termsAccepted": boolean,
	[JsonProperty("termsAccepted", NullValueHandling = NullValueHandling.Ignore)]
	bool TermsAccepted { get; set; }
	//	"telemetryAcknowledged": boolean,
	[JsonProperty("telemetryAcknowledged", NullValueHandling = NullValueHandling.Ignore)]
	bool TelemetryAcknowledged { get; set; }
}
}
