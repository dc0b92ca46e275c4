using Lornetec.Bind.Engine;
using Lornetec.Bind.Engine.Jobs;
using Lornetec.Bind.Types;
using Lornetec.Bind.UI.Shell.Host.Imanage;

namespace Lornetec.Bind.UI.Shell.Engine;

/// <summary>
/// Builds the options the shell runs the engine with.
/// </summary>
public static class BindEngineSetup
{
    /// <summary>
    /// The demo's matter is the new matter and its library backs the fixture sources; the
    /// store is the caller's decision.
    /// </summary>
    public static BindEngineOptions Options(BindDemo demo, string storeRoot, string appVersion, bool viewUrls,
        ISourceIntake? dms = null)
    {
        var matter = demo.Matter;
        var fixtures = new FixtureSources(matter.Library);

        var options = new BindEngineOptions(storeRoot)
        {
            NewMatter = matter,
            AppVersion = appVersion,
            ViewUrls = viewUrls,
            // Where a DMS intake is given, what the fixtures cannot serve goes to it.
            Intake = new LocalSources(dms is null ? fixtures : new DemoWorkspaceOr(fixtures, dms))
        };
        return options;
    }

    /// <summary>
    /// Sends the demo workspace, and files whose DMS ids name no library, to the fixture
    /// sources; everything else goes to the DMS intake.
    /// </summary>
    sealed class DemoWorkspaceOr(FixtureSources demo, ISourceIntake dms) : ISourceIntake
    {
        /// <summary>
        /// Arms are tried in order and the first match wins.
        /// </summary>
        public IntakeListing List(NewSourceDto source, IReadOnlyList<string> library) => source switch
        {
            NewSourceDmsWorkspaceDto { WorkspaceId: "CL-2026-000123" }
                => demo.List(source, library),

            // Fixture document ids carry no library.
            NewSourceFilesDto { Files: var files } when files.All(f
                    => f.Ref is SourceRefDms id && ImanageDocumentId.LibraryOf(id.Id) is null)
                => demo.List(source, library),

            _ => dms.List(source, library),
        };
    }
}
