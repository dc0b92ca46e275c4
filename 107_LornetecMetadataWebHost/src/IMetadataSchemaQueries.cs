/*
 * Lists the query keys as dotted JSON names, each typed object so that any JSON value fits, with
 * no payload shape declared here. NullValueHandling.Ignore means only the members set to non-null
 * values reach the written JSON.
 */
using Newtonsoft.Json;

namespace Lornetec.Metadata.WebHost
{
    /// <summary>
    /// Each dotted name is a single literal key, and all of them sit at the top level of one flat
    /// object.
    /// </summary>
    public interface IMetadataSchemaQueries
    {
        [JsonProperty("activity.list", NullValueHandling = NullValueHandling.Ignore)]
        object ActivityList { get; set; }

        [JsonProperty("channel.info", NullValueHandling = NullValueHandling.Ignore)]
        object ChannelInfo { get; set; }

        [JsonProperty("clipboard.readText", NullValueHandling = NullValueHandling.Ignore)]
        object ClipboardReadText { get; set; }

        /// <summary>
        /// The signIn and signOut queries for dms.quaritra have no typed payload.
        /// </summary>
        [JsonProperty("dms.quaritra.signIn", NullValueHandling = NullValueHandling.Ignore)]
        object DmsQuaritraSignIn { get; set; }

        [JsonProperty("dms.quaritra.signOut", NullValueHandling = NullValueHandling.Ignore)]
        object DmsQuaritraSignOut { get; set; }

        /// <summary>
        /// The clean, convertToPdf, export, scan and stage queries for documents are all untyped
        /// object values.
        /// </summary>
        [JsonProperty("document.clean", NullValueHandling = NullValueHandling.Ignore)]
        object DocumentClean { get; set; }

        [JsonProperty("document.convertToPdf", NullValueHandling = NullValueHandling.Ignore)]
        object DocumentConvertToPdf { get; set; }

        [JsonProperty("document.export", NullValueHandling = NullValueHandling.Ignore)]
        object DocumentExport { get; set; }

        [JsonProperty("document.scan", NullValueHandling = NullValueHandling.Ignore)]
        object DocumentScan { get; set; }

        [JsonProperty("document.stage", NullValueHandling = NullValueHandling.Ignore)]
        object DocumentStage { get; set; }

        [JsonProperty("files.select", NullValueHandling = NullValueHandling.Ignore)]
        object FilesSelect { get; set; }

        /// <summary>
        /// The four license keys are untyped, and Newtonsoft.Json reads any value they hold as a
        /// JToken or primitive.
        /// </summary>
        [JsonProperty("license.activate", NullValueHandling = NullValueHandling.Ignore)]
        object LicenseActivate { get; set; }

        [JsonProperty("license.deactivate", NullValueHandling = NullValueHandling.Ignore)]
        object LicenseDeactivate { get; set; }

        [JsonProperty("license.refresh", NullValueHandling = NullValueHandling.Ignore)]
        object LicenseRefresh { get; set; }

        [JsonProperty("license.status", NullValueHandling = NullValueHandling.Ignore)]
        object LicenseStatus { get; set; }

        [JsonProperty("onboarding.status", NullValueHandling = NullValueHandling.Ignore)]
        object OnboardingStatus { get; set; }

        /// <summary>
        /// The exported profiles are typed as object here and have no declared structure.
        /// </summary>
        [JsonProperty("profiles.export", NullValueHandling = NullValueHandling.Ignore)]
        object ProfilesExport { get; set; }

        [JsonProperty("update.status", NullValueHandling = NullValueHandling.Ignore)]
        object UpdateStatus { get; set; }
    }
}
