using Lornetec.Sweeper.UI.Ipc.Resolvers;
using Lornetec.Utilities.NetStandard.Text;
using log4net;

namespace Lornetec.Sweeper.UI.Ipc.Handlers;

/// <summary>
/// Processes a single <see cref="IpcMessage.CleanRequest"/>: brings the staging window to the
/// front, asks the per-source <see cref="ICleanFileResolver"/> to materialise the requested
/// tokens, and feeds the resolved files and per-token failures into the
/// <see cref="IMetadataFileSink"/>.
/// </summary>
internal sealed class CleanRequestHandler
{
    private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);

    /// <summary>
    /// Maximum time the handler waits per request for the DMS readiness gate before reporting
    /// each token as still initialising.
    /// </summary>
    private static readonly TimeSpan ReadinessWaitBudget = TimeSpan.FromSeconds(60);

    private readonly IMetadataFileSink _sink;
    private readonly IMainWindowActivator _activator;
    private readonly Func<CleanSource, ICleanFileResolver?> _resolverLookup;
    private readonly IDmsReadyGate _gate;

    /// <param name="sink">Receives the resolved files and <see cref="FailedToken"/>s.</param>
    /// <param name="activator">Brings the staging window to the user's attention.</param>
    /// <param name="resolverLookup">
    /// Yields the registered resolver for a given source, or <c>null</c> when no resolver is wired.
    /// </param>
    /// <param name="gate">DMS readiness signal awaited before a resolver is invoked.</param>
    public CleanRequestHandler(
        IMetadataFileSink sink,
        IMainWindowActivator activator,
        Func<CleanSource, ICleanFileResolver?> resolverLookup,
        IDmsReadyGate gate)
    {
        _sink = sink;
        _activator = activator;
        _resolverLookup = resolverLookup;
        _gate = gate;
    }

    /// <summary>
    /// Handles a clean request end-to-end. Per-token failures are surfaced through
    /// <see cref="IMetadataFileSink.AddFileErrors"/>; whole-request failures (resolver throws)
    /// surface as a rejection covering all tokens.
    /// </summary>
    /// <remarks>
    /// A request without tokens only activates the window. Otherwise the handler waits on
    /// <see cref="IDmsReadyGate.WaitForAsync"/>; if the DMS is not ready within the budget, every
    /// token is reported as &quot;{Display} is still initializing. Please retry in a moment.&quot;
    /// </remarks>
    public async Task Handle(IpcMessage.CleanRequest request, CancellationToken ct)
    {
        // The window is activated before anything else, even for empty requests or ones that fail
        // later.
        _activator.Activate();

        if (request.Tokens.Count == 0)
        {
            return;
        }

        // The readiness wait is keyed by source and can consume the full 60-second budget before
        // any token is looked at.
        if (!await _gate.WaitForAsync(request.Source, CleanRequestHandler.ReadinessWaitBudget, ct).ConfigureAwait(false))
        {
            var stillStartingReason = $"{CleanRequestHandler.SourceDisplayName(request.Source)} is still initializing. Please retry in a moment.";
            foreach (var loggedToken in request.Tokens)
            {
                // One warning per token, each with the token redacted for its source.
                CleanRequestHandler.Log.Warn($"[IPC] DMS '{request.Source}' not ready within timeout for token '{redactTokenForLog(request.Source, loggedToken)}'");
            }

            _sink.AddFileErrors(CleanRequestHandler.MakeFailures(request.Source, request.Tokens, stillStartingReason));
            return;
        }

        // The lookup runs only after readiness succeeds, so an unsupported source still waits on
        // the gate first.
        var resolver = _resolverLookup(request.Source);
        if (resolver is null)
        {
            CleanRequestHandler.Log.Warn($"[IPC] No resolver registered for source '{request.Source}'");
            _sink.AddFileErrors(CleanRequestHandler.MakeFailures(request.Source, request.Tokens, $"unsupported source '{request.Source}'"));
            return;
        }

        ResolveResult result;
        try
        {
            // Cancellation raised inside the resolver is caught below as a whole-request failure
            // rather than propagated.
            result = await resolver.ResolveAsync(request.Tokens, ct).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            CleanRequestHandler.Log.Error($"[IPC] Resolver threw for source '{request.Source}'", ex);
            _sink.AddFileErrors(CleanRequestHandler.MakeFailures(request.Source, request.Tokens, $"resolver error: {ex.Message}"));
            return;
        }

        // Resolved files are delivered before failures; a batch can produce both.
        if (result.Resolved.Count > 0)
        {
            _sink.AddFiles(result.Resolved);
        }

        if (result.Failed.Count > 0)
        {
            // Failures from the resolver carry raw tokens; they are redacted here so no unredacted
            // token reaches the sink.
            _sink.AddFileErrors(result.Failed.Select(f => f with { Token = CleanRequestHandler.redactTokenForLog(request.Source, f.Token) }).ToList());
        }
    }

    /// <summary>Friendly source name surfaced in user-visible per-token failure messages.</summary>
    private static string SourceDisplayName(CleanSource source) => source switch
    {
        CleanSource.Imanage => "iManage",
        CleanSource.NetDocs => "NetDocs",
        CleanSource.Quaritra => "Renvobex 365",
        _ => source.ToString(),
    };

    private static IReadOnlyList<FailedToken> MakeFailures(CleanSource source, IReadOnlyList<string> tokens, string reason)
    {
        var list = new List<FailedToken>(tokens.Count);
        foreach (var token in tokens)
        {
            // Each reported token is redacted for its source, matching the resolver-failure path.
            list.Add(new FailedToken(redactTokenForLog(source, token), reason));
        }

        return list;
    }

    /// <summary>
    /// Redacts a token for logs and reported failures; Renvobex 365 tokens use their own redaction.
    /// </summary>
    private static string redactTokenForLog(CleanSource source, string token)
    {
        // Every source except Renvobex 365 shares the generic redaction.
        if (source != CleanSource.Quaritra)
        {
            return LinkRedaction.ForLog(token);
        }

        return LinkRedaction.ForQuaritraToken(token);
    }
}
