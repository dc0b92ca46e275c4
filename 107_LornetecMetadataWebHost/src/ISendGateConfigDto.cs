/*
 * Declares the JSON shape of send-gate settings as four action enums bound to camelCase keys.
 * Three share ESendGateAction, while the protected-file case has its own
 * ESendGateProtectedFileAction.
 */
using Newtonsoft.Json;

namespace Lornetec.Metadata.WebHost
{
    public interface ISendGateConfigDto
    {
        /// <summary>
        /// Enums are value types and never null, so the ignore setting only matters when reading: a
        /// JSON null is skipped and leaves the property unassigned instead of failing.
        /// </summary>
        [JsonPropertyAttribute("notFinishedCleaning", NullValueHandling = NullValueHandling.Ignore)]
        ESendGateAction NotFinishedCleaning
        {
            get;
            set;
        }
        [JsonPropertyAttribute("protectedFile", NullValueHandling = NullValueHandling.Ignore)]
        ESendGateProtectedFileAction ProtectedFile
        {
            get;
            set;
        }
        [JsonPropertyAttribute("trackedChangesDetected", NullValueHandling = NullValueHandling.Ignore)]
        ESendGateAction TrackedChangesDetected
        {
            get;
            set;
        }
        [JsonPropertyAttribute("unsupportedFile", NullValueHandling = NullValueHandling.Ignore)]
        ESendGateAction UnsupportedFile
        {
            get;
            set;
        }
    }
}
