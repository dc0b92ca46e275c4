/*
 * Describes one activity entry as a JSON contract of nineteen properties, mostly strings, lists
 * and nullable enums that are dropped from written JSON when null. Kind and Sequence are
 * non-nullable, so they appear in every written record.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Lornetec.Metadata.WebHost
{
    public interface IActivityRecord
    {
        [JsonProperty(@"bundle", NullValueHandling = NullValueHandling.Ignore)]
        EMetadataBundleKind? Bundle { get; set; }
        [JsonProperty(@"destination", NullValueHandling = NullValueHandling.Ignore)]
        EMetadataExporterKind? Destination { get; set; }
        [JsonProperty(@"documentId", NullValueHandling = NullValueHandling.Ignore)]
        string DocumentId { get; set; }
        [JsonProperty(@"fileName", NullValueHandling = NullValueHandling.Ignore)]
        string FileName { get; set; }
        [JsonProperty(@"handles", NullValueHandling = NullValueHandling.Ignore)]
        List<string> Handles { get; set; }
        /// <summary>
        /// Kind is a non-nullable enum, unlike Status. An unset Kind is still written, as its
        /// default value, and a JSON null for it is skipped on read rather than failing.
        /// </summary>
        [JsonProperty(@"kind", NullValueHandling = NullValueHandling.Ignore)]
        EActivityKind Kind { get; set; }
        [JsonProperty(@"operationId", NullValueHandling = NullValueHandling.Ignore)]
        string OperationId { get; set; }
        [JsonProperty(@"origin", NullValueHandling = NullValueHandling.Ignore)]
        IDmsFileOrigin Origin { get; set; }
        [JsonProperty(@"outputFileName", NullValueHandling = NullValueHandling.Ignore)]
        string OutputFileName { get; set; }
        [JsonProperty(@"profileId", NullValueHandling = NullValueHandling.Ignore)]
        string ProfileId { get; set; }
        [JsonProperty(@"profileName", NullValueHandling = NullValueHandling.Ignore)]
        string ProfileName { get; set; }
        /// <summary>
        /// Reason is a free string here, while IAbandonArtifactRequest carries its reason as
        /// EArtifactAbandonReason.
        /// </summary>
        [JsonProperty(@"reason", NullValueHandling = NullValueHandling.Ignore)]
        string Reason { get; set; }
        [JsonProperty(@"relatedHandles", NullValueHandling = NullValueHandling.Ignore)]
        List<string> RelatedHandles { get; set; }
        /// <summary>
        /// Held as a double, so sequence numbers stay exact integers only up to 2^53; zero is still
        /// written, because Ignore only drops nulls.
        /// </summary>
        [JsonProperty(@"sequence", NullValueHandling = NullValueHandling.Ignore)]
        double Sequence { get; set; }
        [JsonProperty(@"sessionId", NullValueHandling = NullValueHandling.Ignore)]
        string SessionId { get; set; }
        [JsonProperty(@"status", NullValueHandling = NullValueHandling.Ignore)]
        EActivityStatus? Status { get; set; }
        [JsonProperty(@"timestamp", NullValueHandling = NullValueHandling.Ignore)]
        string Timestamp { get; set; }
        [JsonProperty(@"versionNumber", NullValueHandling = NullValueHandling.Ignore)]
        string VersionNumber { get; set; }
        [JsonProperty(@"warnings", NullValueHandling = NullValueHandling.Ignore)]
        List<IExportItemWarning> Warnings { get; set; }
    }
}
