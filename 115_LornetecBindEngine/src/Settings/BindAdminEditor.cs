/*
 * Builds the bridge router for the admin settings editor by taking the routes the settings store
 * registers and adding rule-pack preview and library routes on top. The samples worker, the
 * front-matter worker and the library publisher are optional. A route whose helper is null is
 * still registered, but it answers with an exception, a null result or a refusal.
 */
using System.Text.Json.Nodes;
using Lornetec.Bind.Engine.Bridge;
using Lornetec.Bind.Engine.Jobs;
using Lornetec.Bind.Engine.Views;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Settings;

public static class BindAdminEditor
{
    /// <summary>
    /// With no publisher or preview workers, both preview routes throw and publishing is refused.
    /// </summary>
    public static BindBridgeRouter Router(BindSettingsSource settings)
    {
        return Router(new BindSettingsStore(settings), null);
    }

    public static BindBridgeRouter Router(BindSettingsStore store, LibraryPublisher? publisher,
        SampleBundlePreview? samples = null, PackFrontMatterPreview? fronts = null)
    {
        // The handlers below are added to the router the store has already filled with its own
        // routes.
        var router = BindSettingsStore.Router(store);
        // If the front-matter worker is null, the handler throws BindQueryException with code
        // workerUnavailable when it is invoked, instead of returning a task.
        router.Handle<RulePacksFrontMatterPreviewRequest, FrontMatterPreviewDto>("rulePacks.frontMatterPreview",
            (r, _, ct) => fronts?.AskAsync(r, ct) ?? throw new BindQueryException("workerUnavailable"));
        router.Handle<JsonObject, IReadOnlyDictionary<string, IReadOnlyList<ChangeItemDto>>>(
            "rulePacks.policyExamples", (r, _, _) =>
                Task.FromResult(RevisionPreviews.PolicyExamples(r["rulePack"]!.AsObject())));
        router.Handle<JsonObject, SampleBundlePreviewDto>("rulePacks.samplePreview",
            (r, _, ct) => samples?.AskAsync(r["rulePack"]!.AsObject(), ct)
                          ?? throw new BindQueryException("workerUnavailable"));
        // Without a publisher, this route succeeds with a null result rather than failing.
        router.Handle<SettingsLibraryHistoryRequest, LibraryHistoryDto>("settings.libraryHistory",
            async (r, _, _) => publisher is null ? null! : await publisher.HistoryAsync(r.Load).ConfigureAwait(false));
        // Without a publisher, this route returns a refusal marked InvalidLocation instead of
        // throwing.
        router.Handle<LibraryPublishRequest, LibraryPublishResultDto>("settings.publishLibrary",
            (r, _, _) => publisher?.PublishAsync(r)
                         ?? Task.FromResult(new LibraryPublishResultDto
                         {
                             Refused = LibraryPublishResultRefused.InvalidLocation,
                             Detail = "Bind.Library.Location is not set"
                         }));
        return router;
    }
}
