/*
 * Declares the event keys as dotted JSON names, each mapped to a payload type, plus small wrapper
 * interfaces for events whose payload is a list or an error string. Every member is a reference
 * type marked NullValueHandling.Ignore, so Newtonsoft.Json leaves out each event property that is
 * null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Lornetec.Metadata.WebHost
{
    /// <summary>
    /// As with the commands, each dotted name is one literal top-level key in a flat object.
    /// </summary>
    public interface IMetadataSchemaEvents
    {
        [JsonProperty("activity.appended", NullValueHandling = NullValueHandling.Ignore)]
        IActivityRecord ActivityAppended { get; set; }

        [JsonProperty("app.error", NullValueHandling = NullValueHandling.Ignore)]
        IErrorEvent AppError { get; set; }

        /// <summary>
        /// The clean, export and scan progress events all share the IProgressEvent payload shape.
        /// </summary>
        [JsonProperty("clean.progress", NullValueHandling = NullValueHandling.Ignore)]
        IProgressEvent CleanProgress { get; set; }

        [JsonProperty("export.progress", NullValueHandling = NullValueHandling.Ignore)]
        IProgressEvent ExportProgress { get; set; }

        /// <summary>
        /// The payload wraps the list under "files", so the JSON is an object and not a bare array.
        /// </summary>
        [JsonProperty("files.add", NullValueHandling = NullValueHandling.Ignore)]
        IMetadataSchemaEventsFilesAdd FilesAdd { get; set; }

        /// <summary>
        /// Errors arrive under the key "files.add.errors", a separate top-level name and not a
        /// child of "files.add".
        /// </summary>
        [JsonProperty("files.add.errors", NullValueHandling = NullValueHandling.Ignore)]
        IMetadataSchemaEventsFilesAddErrors FilesAddErrors { get; set; }

        [JsonProperty("imanage.systemBrowserConfirmRequested", NullValueHandling = NullValueHandling.Ignore)]
        IImanageSystemBrowserConfirmRequest ImanageSystemBrowserConfirmRequested { get; set; }

        /// <summary>
        /// The started and ended events share IImanageSystemBrowserWaitingEvent as their payload.
        /// </summary>
        [JsonProperty("imanage.systemBrowserWaitingEnded", NullValueHandling = NullValueHandling.Ignore)]
        IImanageSystemBrowserWaitingEvent ImanageSystemBrowserWaitingEnded { get; set; }

        [JsonProperty("imanage.systemBrowserWaitingStarted", NullValueHandling = NullValueHandling.Ignore)]
        IImanageSystemBrowserWaitingEvent ImanageSystemBrowserWaitingStarted { get; set; }

        [JsonProperty("mip.fileNotice", NullValueHandling = NullValueHandling.Ignore)]
        IMipFileNoticeEvent MipFileNotice { get; set; }

        [JsonProperty("netdocs.bulkSaveContinueRequested", NullValueHandling = NullValueHandling.Ignore)]
        INetDocsBulkSaveContinueRequest NetdocsBulkSaveContinueRequested { get; set; }

        /// <summary>
        /// The payload is typed as object and declares no fields.
        /// </summary>
        [JsonProperty("profiles.externalUpdate", NullValueHandling = NullValueHandling.Ignore)]
        object ProfilesExternalUpdate { get; set; }

        [JsonProperty("profiles.importError", NullValueHandling = NullValueHandling.Ignore)]
        IMetadataSchemaEventsProfilesImportError ProfilesImportError { get; set; }

        [JsonProperty("scan.progress", NullValueHandling = NullValueHandling.Ignore)]
        IProgressEvent ScanProgress { get; set; }

        [JsonProperty("view.navigate", NullValueHandling = NullValueHandling.Ignore)]
        INavigateEvent ViewNavigate { get; set; }
    }

    /// <summary>
    /// A null Files list drops the "files" key, and an empty list is written as [].
    /// </summary>
    public interface IMetadataSchemaEventsFilesAdd
    {
        [JsonProperty("files", NullValueHandling = NullValueHandling.Ignore)]
        List<IStagedFileDto> Files { get; set; }
    }

    public interface IMetadataSchemaEventsFilesAddErrors
    {
        [JsonProperty("errors", NullValueHandling = NullValueHandling.Ignore)]
        List<IFileAddError> Errors { get; set; }
    }

    /// <summary>
    /// The import failure is reported as a single string under "error".
    /// </summary>
    public interface IMetadataSchemaEventsProfilesImportError
    {
        [JsonProperty("error", NullValueHandling = NullValueHandling.Ignore)]
        string Error { get; set; }
    }
}
