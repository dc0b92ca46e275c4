/*
 * Defines the closed set of messages the background worker accepts, as one abstract record whose
 * nested sealed records each carry the data for one kind of request. Every case except Empty and
 * Silent is tagged with an attribute naming the handler group it belongs to. Cases that implement
 * ILornetecScheme also carry a Source string and expose LinkPaths, the paths or identifiers the
 * request refers to. Being records, all cases compare by value, member by member, and hold no
 * behaviour beyond LinkPaths.
 */
using System.Collections.Generic;
using Lornetec.CompareTool.BackgroundWorker.FileProcessing;
using Lornetec.CompareTool.BackgroundWorker.Models;
using Lornetec.CompareTool.SettingsUi;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Files;
using QuickCompareSettings = Lornetec.CompareTool.SettingsUi.QuickCompareSettings;

namespace Lornetec.CompareTool.BackgroundWorker.Core;

/// <summary>
/// Each message kind is one nested record deriving from this base, and the type is matched on its
/// concrete case.
/// </summary>
public abstract record IpcMessage
{
    /// <summary>
    /// A private constructor means only records nested inside IpcMessage can derive from it, so
    /// every message kind must be declared here.
    /// </summary>
    private IpcMessage()
    {
    }

    /// <summary>
    /// Empty and Silent carry no members, so any two instances of the same one compare equal.
    /// </summary>
    public sealed record Empty : IpcMessage;

    public sealed record Silent : IpcMessage;

    [ProjectHandler]
    public sealed record LornetecProjectFile(
        FilePath FilePath
    ) : IpcMessage;

    /// <summary>
    /// Run defaults to false, so a caller giving only the path builds a message with Run off.
    /// </summary>
    [SingleFileHandler]
    public sealed record SingleFilePath(
        FilePath Value,
        bool Run = false
    ) : IpcMessage;

    [SingleFileHandler]
    public sealed record DelimitedArguments(
        ImmutableList<string> Values
    ) : IpcMessage;

    /// <summary>
    /// Carries no path at all, which is why its LinkPaths is empty.
    /// </summary>
    [SingleFileHandler]
    public sealed record LegacyAddIn(
        string Source
    ) : IpcMessage, ILornetecScheme
    {
        public IEnumerable<string> LinkPaths => [];
    }

    [SingleFileHandler]
    public sealed record VstoAddInSingleFile(
        FilePath FilePath,
        string Source
    ) : IpcMessage, ILornetecScheme
    {
        /// <summary>
        /// Relies on an explicit string conversion defined on FilePath to give a one-element list.
        /// </summary>
        public IEnumerable<string> LinkPaths => [(string)FilePath];
    }

    [VstoAddInHandler]
    public sealed record VstoAddInTwoFiles(
        FilePath OriginalPath,
        FilePath ModifiedPath,
        string Source
    ) : IpcMessage, ILornetecScheme
    {
        /// <summary>
        /// Lists the original path first and the modified path second, matching the constructor
        /// order.
        /// </summary>
        public IEnumerable<string> LinkPaths => [(string)OriginalPath, (string)ModifiedPath];
    }

    /// <summary>
    /// Here Source comes before Run, while OneClickPair, OneClickMany, ComparisonManyFiles and
    /// ComparisonPair take Run before Source, so positional construction must follow each record's
    /// own order.
    /// </summary>
    [FileMutetator]
    public sealed record CompareVersions(
        string ResourceIdentifier,
        CompareVersionsMode Mode,
        string Source,
        QuickCompareSettings.CompareAction Run
    ) : IpcMessage, ILornetecScheme
    {
        public IEnumerable<string> LinkPaths => [ResourceIdentifier];
    }

    [FileMutetator]
    public sealed record CompareVersionsMany(
        ImmutableList<string> ResourceIdentifiers,
        CompareVersionsMode Mode,
        string Source,
        QuickCompareSettings.CompareAction Run
    ) : IpcMessage, ILornetecScheme
    {
        /// <summary>
        /// Returns ResourceIdentifiers as is, so its order and any duplicates pass straight through
        /// to LinkPaths.
        /// </summary>
        public IEnumerable<string> LinkPaths => ResourceIdentifiers;
    }

    [FileMutetator]
    public sealed record OneClickPair(
        string OriginalResourceIdentifier,
        string ModifiedResourceIdentifier,
        QuickCompareSettings.CompareAction Run,
        string Source
    ) : IpcMessage, ILornetecScheme
    {
        public IEnumerable<string> LinkPaths => [OriginalResourceIdentifier, ModifiedResourceIdentifier];
    }

    [FileMutetator]
    public sealed record OneClickMany(
        ImmutableList<string> ResourceIdentifiers,
        QuickCompareSettings.CompareAction Run,
        string Source
    ) : IpcMessage, ILornetecScheme
    {
        public IEnumerable<string> LinkPaths => ResourceIdentifiers;
    }

    [MultiFileSelectionHandler]
    public sealed record ComparisonManyFiles(
        ImmutableList<string> ResourceIdentifiers,
        QuickCompareSettings.CompareAction Run,
        string Source
    ) : IpcMessage, ILornetecScheme
    {
        public IEnumerable<string> LinkPaths => ResourceIdentifiers;
    }

    /// <summary>
    /// Only the first five members are required; the rest take their defaults, and HideChanges is
    /// nullable so it has a third, unset state besides true and false.
    /// </summary>
    [FileMutetator]
    public sealed record ComparisonPair(
        string OriginalResourceIdentifier,
        string ModifiedResourceIdentifier,
        QuickCompareSettings.CompareAction Run,
        string Source,
        bool? HideChanges,
        bool IsBackgroundJob = false,
        string? ProfileName = null,
        string? OlderPassword = null,
        string? NewerPassword = null,
        string? OlderSelectionJson = null,
        string? NewerSelectionJson = null,
        SelectorTarget Target = SelectorTarget.Default
    ) : IpcMessage, ILornetecScheme
    {
        /// <summary>
        /// Covers just the two resource identifiers; the profile name, passwords and selection JSON
        /// are not part of LinkPaths.
        /// </summary>
        public IEnumerable<string> LinkPaths => [OriginalResourceIdentifier, ModifiedResourceIdentifier];
    }

    // HTML Viewer
    [ParameterlessHandler]
    public sealed record OpenRedline(
        string Url,
        string File,
        string OriginalName,
        string ModifiedName,
        string Source
    ) : IpcMessage, ILornetecScheme
    {
        /// <summary>
        /// Empty even though the record holds a File string, so that file is not reported as a link
        /// path.
        /// </summary>
        public IEnumerable<string> LinkPaths => [];
    }

    /// <summary>
    /// Like the other plain Html records below, it takes no Source and does not implement
    /// ILornetecScheme, so it has no LinkPaths.
    /// </summary>
    [ParameterlessHandler]
    public sealed record HtmlCompare(
        string Original,
        string Modified,
        string LayoutOptimisation,
        bool CompareImages
    ) : IpcMessage;

    [ParameterlessHandler]
    public sealed record HtmlCompareSelection(
        string Original,
        string Modified,
        string Selection,
        string LayoutOptimisation,
        bool CompareImages
    ) : IpcMessage;

    // Annotator & Revisions
    [ParameterlessHandler]
    public sealed record HtmlAnnotateRevisions(string Redline) : IpcMessage;

    [ParameterlessHandler]
    public sealed record HtmlSerializeEditorRedline(
        string Redline,
        string LayoutOptimisation
    ) : IpcMessage;

    [ParameterlessHandler]
    public sealed record HtmlPrepareEditorRedline(
        string Redline,
        string LayoutOptimisation
    ) : IpcMessage;

    [ParameterlessHandler]
    public sealed record HtmlClearAnnotations(string Redline) : IpcMessage;

    [ParameterlessHandler]
    public sealed record HtmlClearFragmentAnnotations(string Redline) : IpcMessage;

    [ParameterlessHandler]
    public sealed record HtmlAcceptRevision(string AnnotatedRedline, string RevisionId) : IpcMessage;

    [ParameterlessHandler]
    public sealed record HtmlRejectRevision(string AnnotatedRedline, string RevisionId) : IpcMessage;

    [ParameterlessHandler]
    public sealed record HtmlAcceptAll(string AnnotatedRedline) : IpcMessage;

    [ParameterlessHandler]
    public sealed record HtmlRejectAll(string AnnotatedRedline) : IpcMessage;

    [ParameterlessHandler]
    public sealed record HtmlObfuscateEmails(
        string Original,
        string Modified
    ) : IpcMessage;

    /// <summary>
    /// The two email texts (already decoded from the link's base64) to compare, with the source
    /// each was taken from.
    /// </summary>
    [ParameterlessHandler]
    public sealed record CompareEmail(
        string OldContent,
        string OldSourceType,
        string NewContent,
        string NewSourceType
    ) : IpcMessage;

    [ParameterlessHandler]
    public sealed record HtmlCopyToClipboard(
        string HeadContent,
        string BodyContent
    ) : IpcMessage;

    [ParameterlessHandler]
    public sealed record IsDmsQuery(string FilePath) : IpcMessage;

    /// <summary>
    /// Record equality compares array members by reference, so two queries holding the same paths
    /// in different arrays are not equal.
    /// </summary>
    [ParameterlessHandler]
    public sealed record IsDmsBatchQuery(string[] FilePaths) : IpcMessage;

    /// <summary>
    /// Count is not checked here; the record accepts zero or a negative value as given.
    /// </summary>
    [ParameterlessHandler]
    public sealed record GetRecentFilesQuery(int Count) : IpcMessage;

    /// <summary>
    /// Member-less queries like this one compare equal to every other instance of the same type.
    /// </summary>
    [ParameterlessHandler]
    public sealed record GetOpenOfficeDocumentsQuery : IpcMessage;

    [ParameterlessHandler]
    public sealed record GetDesktopInfoQuery : IpcMessage;

    [ParameterlessHandler]
    public sealed record GetProfilesQuery : IpcMessage;

    [ParameterlessHandler]
    public sealed record GetDocumentVersionsQuery(string DocumentPath) : IpcMessage;

    [ParameterlessHandler]
    public sealed record GetRedlineInEmailLicenseQuery : IpcMessage;

    [ParameterlessHandler]
    public sealed record GetJobStatusQuery(string JobId) : IpcMessage;

    [ParameterlessHandler]
    public sealed record CancelJobCommand(string JobId) : IpcMessage;

    [ParameterlessHandler]
    public sealed record GetJobExportOptionsQuery(string JobId) : IpcMessage;

    /// <summary>
    /// The option and config values travel as separate arrays, and nothing in the record ties their
    /// lengths together; as arrays they also make equality reference-based.
    /// </summary>
    [ParameterlessHandler]
    public sealed record ExecuteJobMultiExportCommand(
        string JobId,
        string CategoryId,
        string[] OptionIds,
        string[] OptionFileExtensions,
        string[] OptionFileNames,
        string[] ConfigItemIds,
        string[] ConfigItemValues,
        bool ZipOutput
    ) : IpcMessage;

    [ParameterlessHandler]
    public sealed record OpenViewerForJobCommand(string JobId) : IpcMessage;

    [ParameterlessHandler]
    public sealed record GetJobChangesDataQuery(string JobId) : IpcMessage;

    [ParameterlessHandler]
    public sealed record PickFromDmsQuery(string DmsType) : IpcMessage;

    [ParameterlessHandler]
    public sealed record GetSettingQuery(string SettingName) : IpcMessage;

    [ParameterlessHandler]
    public sealed record SetSettingCommand(string SettingName, string Value) : IpcMessage;

    /// <summary>
    /// Uuid is kept as a plain string and is not parsed or validated by the record.
    /// </summary>
    [ParameterlessHandler]
    public sealed record GetTempFileQuery(string Uuid) : IpcMessage;
}
