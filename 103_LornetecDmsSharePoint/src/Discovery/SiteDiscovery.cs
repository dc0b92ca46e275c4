using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Lornetec.Dms.SharePoint.Graph;
using Lornetec.Dms.SharePoint.Telemetry;
using Lornetec.Identity;
using log4net;
using Microsoft.Graph;
using Microsoft.Graph.Models;

namespace Lornetec.Dms.SharePoint.Discovery
{
    /// <summary>
    ///     Orchestrates the registered <see cref="ISiteDiscoverySource" /> collection. Each enabled
    ///     source applicable under <see cref="SiteDiscoveryOptions" />: spawns its own producer
    ///     task; the yielded channel exposes a single unified <see cref="IAsyncEnumerable{T}" />
    ///     to consumers. The channel completes when every producer has finished, surfacing the
    ///     aggregated outcome: all sources failing throws
    ///     <see cref="DiscoveryAllSourcesFailedException" />; mixed outcome stays silent
    ///     (degraded tenant state, not actionable by the consumer).
    /// </summary>
    public sealed class SiteDiscovery : ISiteDiscovery
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);

        private readonly IReadOnlyList<ISiteDiscoverySource> _sources;
        private readonly IGraphClientFactory _clientFactory;

        public SiteDiscovery(IEnumerable<ISiteDiscoverySource> sources, IGraphClientFactory clientFactory)
        {
            // Copies the sources once so later changes to the injected sequence do not affect
            // discovery.
            _sources = new List<ISiteDiscoverySource>(sources);
            _clientFactory = clientFactory;
        }

        public IAsyncEnumerable<DiscoveredSite> StreamSitesAsync(SiteDiscoveryOptions options,
            IdentityAuthContext authContext, CancellationToken ct)
        {
            return StreamSitesAsync(options, authContext, ct, null);
        }

        public IAsyncEnumerable<DiscoveredSite> StreamSitesAsync(SiteDiscoveryOptions options, DiscoverySource onlySource,
            IdentityAuthContext authContext, CancellationToken ct)
        {
            return StreamSitesAsync(options, authContext, ct, s => s.Source == onlySource);
        }

        public async IAsyncEnumerable<DiscoveredSite> SearchAsync(string query,
            IdentityAuthContext authContext, [EnumeratorCancellation] CancellationToken ct)
        {
            // Uses default options, so the Search source must still pass IsApplicable with them or
            // the stream is empty. Only sites whose name or address path contains the query, in
            // any case, are passed on.
            await foreach (var site in StreamSitesAsync(new SiteDiscoveryOptions(), authContext, ct,
                               s => s.Source == DiscoverySource.Search))
            {
                if (!site.DisplayName.Contains(query, StringComparison.OrdinalIgnoreCase)
                    && !site.WebUrl.AbsolutePath.Contains(query, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                yield return site;
            }
        }

        /// <summary>
        ///     Enumerates the top-level drives of a site (the Graph equivalent of a site's
        ///     document libraries) as a paginated stream. Uses <c>/sites/{id}/drives</c> which
        ///     returns every standard document library on the site.
        /// </summary>
        public async IAsyncEnumerable<DiscoveredDrive> StreamDrivesAsync(string siteId,
            IdentityAuthContext authContext, [EnumeratorCancellation] CancellationToken ct)
        {
            using var client = await _clientFactory.CreateAsync(authContext, ct).ConfigureAwait(false);
            // With no client the stream ends empty instead of throwing.
            if (client is null)
            {
                yield break;
            }

            async Task<DriveCollectionResponse?> Load(string? nextLink, CancellationToken c)
            {
                return nextLink is null
                    ? await client.Sites[siteId].Drives.GetAsync(cancellationToken: c).ConfigureAwait(false)
                    : await client.Sites[siteId].Drives.WithUrl(nextLink).GetAsync(cancellationToken: c).ConfigureAwait(false);
            }

            await foreach (var drive in SafeGraphPagination
                .EnumerateAsync<DriveCollectionResponse, Drive>(
                    Load,
                    p => p.Value,
                    p => p.OdataNextLink,
                    $"SiteDiscovery.StreamDrivesAsync({siteId})",
                    ct)
                .WithCancellation(ct)
                .ConfigureAwait(false))
            {
                // Drives without an id cannot be addressed later and are skipped.
                if (drive?.Id is null)
                {
                    continue;
                }

                yield return new DiscoveredDrive(
                    drive.Id,
                    drive.Name ?? string.Empty,
                    siteId,
                    DiscoverySource.AllRootSites,
                    Uri.TryCreate(drive.WebUrl, UriKind.Absolute, out var parsed) ? parsed : null);
            }
        }

        private async IAsyncEnumerable<DiscoveredSite> StreamSitesAsync(SiteDiscoveryOptions options,
            IdentityAuthContext authContext, [EnumeratorCancellation] CancellationToken ct,
            Func<ISiteDiscoverySource, bool>? sourceFilter = null)
        {
            // With an unbounded channel, producers never wait on a slow consumer. SingleWriter is
            // false because every source writes concurrently.
            var channel = System.Threading.Channels.Channel.CreateUnbounded<DiscoveredSite>(new UnboundedChannelOptions
            {
                SingleReader = true,
                SingleWriter = false
            });

            var activeSources = new List<ISiteDiscoverySource>();
            foreach (var source in _sources)
            {
                if (!source.IsApplicable(options))
                {
                    continue;
                }

                if (sourceFilter is null || sourceFilter(source))
                {
                    activeSources.Add(source);
                }
            }

            // With no applicable sources the stream is empty and nothing throws, because the
            // all-failed check never runs.
            if (activeSources.Count == 0)
            {
                channel.Writer.Complete();
                yield break;
            }

            Log.Info($"[sharepoint.discovery.started] sources={activeSources.Count}");
            SharePointCounters.IncDiscoveryStarted();

            // Linked to the caller's token so that either the caller or the finally block below
            // can stop all producers.
            using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(ct);

            var tasks = new List<Task<SourceOutcome>>(activeSources.Count);
            foreach (var source in activeSources)
            {
                tasks.Add(ProduceAsync(source, options, authContext, channel.Writer, linkedCts.Token));
            }

            // Completes the writer once every producer has finished, on every branch, so the
            // reader's ReadAllAsync loop can end. Without it the consumer would wait forever after
            // the last source stops.
            _ = Task.WhenAll(tasks).ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    Log.Warn(
                        $"[sharepoint.discovery.source.failed] one or more sources faulted: {t.Exception?.Message}");
                }
                else
                {
                    Log.Info($"[sharepoint.discovery.completed] sources={activeSources.Count}");
                    var outcomes = t.Result;
                    var allFailed = outcomes.All(o => o == SourceOutcome.Failed);
                    var anySucceeded = outcomes.Any(o => o == SourceOutcome.Succeeded);
                    // Any Empty, Skipped or Cancelled outcome prevents the exception. For example,
                    // three sources with two Failed and one Empty complete normally with an empty
                    // stream.
                    if (allFailed && !anySucceeded)
                    {
                        // The exception given to TryComplete is rethrown from ReadAllAsync, so the
                        // consumer sees it during enumeration instead of a silent end.
                        channel.Writer.TryComplete(new DiscoveryAllSourcesFailedException(
                            $"All {activeSources.Count} SharePoint discovery sources failed; tenant state is unknown."));
                        return;
                    }
                }

                channel.Writer.TryComplete();
            }, TaskScheduler.Default);

            var seenSiteIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Dedup on web URL too: different sources may return the same physical
            // site under different ids.
            var seenWebUrls = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var stopReader = false;
            try
            {
                await foreach (var site in channel.Reader.ReadAllAsync(ct))
                {
                    // Checks the id first, so a site with a new id but a URL already seen is still
                    // dropped, though its id stays recorded.
                    if (!seenSiteIds.Add(site.SiteId))
                    {
                        continue;
                    }

                    // A null WebUrl, or one that cannot be normalised, bypasses URL dedup, so such
                    // sites are deduplicated by id only.
                    var normalisedUrl = NormaliseWebUrlForDedup(site.WebUrl);
                    if (normalisedUrl is not null && !seenWebUrls.Add(normalisedUrl))
                    {
                        continue;
                    }

                    // Once at least one site has reached the consumer, the outcome check below is
                    // skipped.
                    stopReader = true;
                    yield return site;
                }
            }
            finally
            {
                // Runs when the consumer stops early, disposes the enumerator or hits an error. It
                // cancels the producers still running, and they return Cancelled instead of
                // writing into a channel nobody reads.
                linkedCts.Cancel();
            }

            if (stopReader)
            {
                yield break;
            }

            // No sites handed to the consumer although some source reported emissions;
            // if another source failed, surface that instead of a silent empty result.
            var explicitOutcomes = await Task.WhenAll(tasks).ConfigureAwait(false);
            var allFailedNow = explicitOutcomes.Any(o => o == SourceOutcome.Failed);
            var anySucceededNow = explicitOutcomes.Any(o => o == SourceOutcome.Succeeded);
            // Throws only when the outcomes include both a Failed and a Succeeded source, such as
            // one Succeeded whose sites were all duplicates plus one Failed.
            if (allFailedNow && anySucceededNow)
            {
                throw new DiscoveryAllSourcesFailedException(
                    $"SharePoint discovery saw {activeSources.Count} sources; emissions arrived but were filtered as duplicates and at least one source failed. Tenant state is unknown.");
            }
        }

        private static async Task<SourceOutcome> ProduceAsync(ISiteDiscoverySource source, SiteDiscoveryOptions options,
            IdentityAuthContext ctx, ChannelWriter<DiscoveredSite> writer, CancellationToken ct)
        {
            try
            {
                var emitted = 0;
                await foreach (var site in source.StreamSitesAsync(options, ctx, ct).WithCancellation(ct)
                                   .ConfigureAwait(false))
                {
                    // Throws ChannelClosedException if the writer was already completed, which is
                    // handled below as Cancelled.
                    await writer.WriteAsync(site, ct).ConfigureAwait(false);
                    emitted++;
                    SharePointCounters.IncDiscoverySitesEmitted();
                }

                Log.Info($"[sharepoint.discovery.source.succeeded] source={source.Source} emitted={emitted}");
                SharePointCounters.IncDiscoverySourceSucceeded();
                // A source that finishes without emitting is reported as Empty, not Succeeded, so
                // it cannot prevent the duplicate-filter exception.
                return emitted > 0 ? SourceOutcome.Succeeded : SourceOutcome.Empty;
            }
            catch (OperationCanceledException)
            {
                return SourceOutcome.Cancelled;
            }
            catch (ChannelClosedException)
            {
                // The writer is already closed; treat as cancellation, not as a
                // per-source failure of ours.
                return SourceOutcome.Cancelled;
            }
            catch (Exception ex)
            {
                // A forbidden Graph response (e.g. a guest account that cannot enumerate
                // the tenant) is downgraded to a skip rather than a failure.
                var isGuestForbidden = ex is Microsoft.Graph.Models.ODataErrors.ODataError odata
                    && SafeGraphPagination.IsForbidden(odata);
                var tag = isGuestForbidden
                    ? "sharepoint.discovery.source.skipped.guest_403"
                    : "sharepoint.discovery.source.failed";
                Log.Warn($"[{tag}] source={source.Source} message={ex.Message}");
                if (isGuestForbidden)
                {
                    SharePointCounters.IncDiscoverySourceSkippedGuest();
                    return SourceOutcome.Skipped;
                }

                SharePointCounters.IncDiscoverySourceFailed();
                return SourceOutcome.Failed;
            }
        }

        /// <summary>
        ///     Normalise a WebUrl for cross-source dedup. Drops query and fragment, strips the
        ///     trailing slash and lowercases, but does NOT strip any path so subsite URLs
        ///     (<c>tenant.sharepoint.com/sites/marketing/sub</c>) stay distinct from the
        ///     parent root (<c>tenant.sharepoint.com</c>).
        /// </summary>
        internal static string? NormaliseWebUrlForDedup(Uri? url)
        {
            if (url is null)
            {
                return null;
            }

            try
            {
                var raw = url.GetLeftPart(UriPartial.Path);
                return raw.TrimEnd('/').ToLowerInvariant();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Only Failed and Succeeded affect the error checks. Empty, Skipped and Cancelled are
        /// neutral.
        /// </summary>
        private enum SourceOutcome
        {
            Succeeded,
            Empty,
            Skipped,
            Failed,
            Cancelled
        }
    }
}
