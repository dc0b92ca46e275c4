using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.Dms;
using Lornetec.Dms.Quaritra;
using Lornetec.Sweeper.Types.Transport;
using Lornetec.Sweeper.UI.Ipc;
using Lornetec.Sweeper.UI.Ipc.Resolvers;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Text;
using log4net;

namespace Lornetec.Sweeper.UI.Shell.Dms;

/// <summary>
/// Renvobex 365 clean-file resolver. Each distinct token is mapped to a descriptor, downloaded and staged in the
/// artefact registry; failures are collected per token.
/// </summary>
/// <param name="enabled">Renvobex 365 integration toggle.</param>
/// <param name="tenantsJson">Persisted Renvobex 365 tenant catalog; the effective enablement resolves from this.</param>
internal sealed class QuaritraCleanFileResolver(
    IInputFileLoader<QuaritraFileDescriptor> loader,
    ArtefactRegistry artefactRegistry,
    Func<bool> enabled,
    Func<string> tenantsJson) : ICleanFileResolver
{
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod()!.DeclaringType);

    public async Task<ResolveResult> ResolveAsync(IReadOnlyList<string> tokens, CancellationToken ct)
    {
        // dedupe while keeping first-seen order (case-sensitive).
        List<string> distinct = tokens.Distinct(StringComparer.Ordinal).ToList();
        var staged = new List<StagedFileDto>(distinct.Count);
        var failed = new List<FailedToken>();
        // The tenant catalog is read once, so the enablement check and the resolver both see the
        // same snapshot.
        string? tenants = tenantsJson();
        // When disabled, every distinct token is reported as failed and nothing is staged; no
        // exception is thrown.
        if (!QuaritraEnablement.EffectiveEnabled(enabled(), tenants))
        {
            Log.Warn($"[Resolver] Renvobex 365 is not enabled; rejecting {distinct.Count} token(s)");
            foreach (var token in distinct)
            {
                failed.Add(new FailedToken(token, "Renvobex 365 integration is not enabled."));
            }
            return new ResolveResult(staged, failed);
        }
        var resourceIdentifierResolver = new QuaritraInputResourceIdentifierResolver(() => tenants);
        foreach (var token in distinct)
        {
            // Cancellation is checked between tokens and propagates instead of returning a partial
            // result.
            ct.ThrowIfCancellationRequested();
            try
            {
                QuaritraFileDescriptor descriptor = resourceIdentifierResolver.ResolveDescriptor(token);
                QuaritraDownloadedFile downloaded = await QuaritraDownload.FetchAsync(loader, descriptor, ct).ConfigureAwait(false);
                staged.Add(new StagedFileDto
                {
                    Path = downloaded.Path,
                    // staged as non-editable: this path never writes back to the source document.
                    Handle = artefactRegistry.StageBytes(downloaded.Path.ParseWindowsFriendly(), downloaded.Bytes, downloaded.Origin, false),
                    Origin = downloaded.Origin
                });
            }
            catch (OperationCanceledException)
            {
                // Rethrown so that a cancellation is never recorded as a failed token.
                throw;
            }
            catch (Exception ex)
            {
                // Surface the specific diagnostic for this token; the token itself is redacted in the log.
                Log.Warn($"[Resolver] Renvobex 365 token '{LinkRedaction.ForQuaritraToken(token)}' failed: {ex.Message}", ex);
                // One token failing does not stop the remaining tokens.
                failed.Add(new FailedToken(token, ex.Message));
            }
        }
        // Each distinct token ends up in exactly one of staged or failed.
        return new ResolveResult(staged, failed);
    }
}
