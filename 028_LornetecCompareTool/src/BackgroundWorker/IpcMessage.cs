/*
 * Defines the fixed set of immutable messages that the background worker can receive. Each nested
 * record is one kind of request, carrying file paths, argument lists, resource identifiers with a
 * compare action, or HTML strings for comparison and revision handling. Code that receives an
 * IpcMessage can tell the kinds apart by matching on the record type.
 */
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Files;
using SettingsUi = Lornetec.CompareTool.SettingsUi;

namespace Lornetec.CompareTool.BackgroundWorker;

public abstract record IpcMessage
{
    /// <summary>
    /// Because the constructor is private, only the nested records can derive from IpcMessage, so
    /// the set of message kinds stays closed.
    /// </summary>
    private IpcMessage() { }

    /// <summary>
    /// Empty and Silent have no fields, so any two instances of the same one compare equal.
    /// </summary>
    public sealed record Empty : IpcMessage;
    public sealed record Silent : IpcMessage;

    public sealed record LornetecProjectFile(FilePath FilePath) : IpcMessage;
    /// <summary>
    /// Run defaults to false when a caller leaves it out.
    /// </summary>
    public sealed record SingleFilePath(FilePath Value, bool Run = false) : IpcMessage;
    public sealed record DelimitedArguments(ImmutableList<string> Values) : IpcMessage;

    /// <summary>
    /// Messages that also implement ILornetecScheme carry a Source string alongside their payload.
    /// </summary>
    public sealed record LegacyAddIn(string Source) : IpcMessage, ILornetecScheme;
    public sealed record VstoAddInSingleFile(FilePath FilePath, string Source) : IpcMessage, ILornetecScheme;
    public sealed record VstoAddInTwoFiles(FilePath OriginalPath, FilePath ModifiedPath, string Source) : IpcMessage, ILornetecScheme;
    public sealed record CompareVersions(string ResourceIdentifier, CompareVersionsMode Mode, string Source, SettingsUi.QuickCompareSettings.CompareAction Run) : IpcMessage, ILornetecScheme;
    public sealed record OneClickPair(string OriginalResourceIdentifier, string ModifiedResourceIdentifier, SettingsUi.QuickCompareSettings.CompareAction Run, string Source) : IpcMessage, ILornetecScheme;
    public sealed record OneClickMany(ImmutableList<string> ResourceIdentifiers, SettingsUi.QuickCompareSettings.CompareAction Run, string Source) : IpcMessage, ILornetecScheme;
    public sealed record ComparisonManyFiles(ImmutableList<string> ResourceIdentifiers, SettingsUi.QuickCompareSettings.CompareAction Run, string Source) : IpcMessage, ILornetecScheme;
    /// <summary>
    /// HideChanges is nullable, so a sender can leave it unset rather than choosing true or false.
    /// </summary>
    public sealed record ComparisonPair(string OriginalResourceIdentifier, string ModifiedResourceIdentifier, SettingsUi.QuickCompareSettings.CompareAction Run, string Source, bool? HideChanges) : IpcMessage, ILornetecScheme;
    /// <summary>
    /// The HTML records carry only plain strings and have no Source.
    /// </summary>
    public sealed record HtmlCompare(string Original, string Modified, string LayoutOptimisation) : IpcMessage;
    public sealed record HtmlAnnotateRevisions(string Redline) : IpcMessage;
    public sealed record HtmlClearAnnotations(string Redline) : IpcMessage;
    /// <summary>
    /// Accept and reject take the same fields: the annotated redline text and the id of the
    /// revision to act on.
    /// </summary>
    public sealed record HtmlAcceptRevision(string AnnotatedRedline, string RevisionId) : IpcMessage;
    public sealed record HtmlRejectRevision(string AnnotatedRedline, string RevisionId) : IpcMessage;
}
