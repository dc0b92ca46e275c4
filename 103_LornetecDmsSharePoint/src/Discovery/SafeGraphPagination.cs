using System.Runtime.CompilerServices;
using Lornetec.Dms.SharePoint.Graph;
using log4net;
using Microsoft.Graph.Models;
using Microsoft.Graph.Models.ODataErrors;

namespace Lornetec.Dms.SharePoint.Discovery;

/// <summary>
/// Wraps a Graph paged enumeration into a single <see cref="IAsyncEnumerable{T}"/>
/// that stops quietly when Graph rejects a page with HTTP 403, keeping the items
/// already yielded. Every other exception propagates unchanged.
/// </summary>
/// <remarks>
/// <para>
/// <c>yield return</c> is not allowed inside a <c>try</c> block that has a <c>catch</c>
/// clause, so only the <c>MoveNextAsync</c> call and the read of <c>Current</c> are
/// guarded; the inner enumerator is disposed in a <c>finally</c> block.
/// </para>
/// <para>
/// Dispatch is by <see cref="Microsoft.Kiota.Abstractions.ApiException.ResponseStatusCode"/>
/// on the public <see cref="ODataError"/> type rather than by the concrete exception type.
/// </para>
/// </remarks>
internal static class SafeGraphPagination
{
    private static readonly ILog LOG = LogManager.GetLogger(typeof(SafeGraphPagination));

    /// <summary>
    /// Streams paged items, stopping (rather than failing) when Graph rejects a page
    /// with HTTP 403, identified by its response status code.
    /// </summary>
    /// <typeparam name="TPage">The Graph page wrapper type.</typeparam>
    /// <typeparam name="TItem">The item type carried by <paramref name="pickItems"/>.</typeparam>
    /// <param name="getPage">Fetches a page.</param>
    /// <param name="pickItems">Extracts items from a typed page.</param>
    /// <param name="pickNextLink">Extracts the next-page link from a typed page.</param>
    /// <param name="sourceLabel">Caller-supplied label used in log lines.</param>
    /// <param name="ct">Cancellation token.</param>
    public static async IAsyncEnumerable<TItem> EnumerateAsync<TPage, TItem>(
        Func<string, CancellationToken, Task<TPage>> getPage,
        Func<TPage, IReadOnlyList<TItem>> pickItems,
        Func<TPage, string?> pickNextLink,
        string sourceLabel,
        [EnumeratorCancellation] CancellationToken ct)
        where TPage : class
        where TItem : class
    {
        // The token is given both to the source and to its enumerator, so cancellation reaches the
        // page fetches as well as the iteration.
        IAsyncEnumerator<TItem> inner = PagedAsyncEnumerable
            .EnumerateAsync(getPage, pickItems, pickNextLink, ct)
            .GetAsyncEnumerator(ct);

        try
        {
            while (true)
            {
                bool hasNext;
                // Starts null each pass so a value from the previous item is never yielded again.
                TItem? current = null;
                try
                {
                    hasNext = await inner.MoveNextAsync().ConfigureAwait(continueOnCapturedContext: false);
                    if (hasNext)
                    {
                        current = inner.Current;
                    }
                }
                catch (ODataError fail) when (IsForbidden(fail))
                {
                    LOG.Info($"{sourceLabel}: {fail.ResponseStatusCode} during pagination — skipping");
                    // Leaving the loop still runs the finally block, so the inner enumerator is
                    // disposed and items already yielded stay with the caller.
                    break;
                }

                // A null item with hasNext true is skipped, not yielded, so null entries on a page
                // never reach the caller; only the end of the inner sequence ends the loop here.
                if (current is null)
                {
                    if (!hasNext)
                    {
                        break;
                    }

                    continue;
                }

                yield return current;
            }
        }
        finally
        {
            // A failure while disposing is only logged, so it cannot replace a 403 stop, a normal
            // end or an exception already propagating.
            try
            {
                await inner.DisposeAsync().ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception disposeErr)
            {
                LOG.Debug($"{sourceLabel}: enumerator dispose raised: {disposeErr.Message}");
            }
        }
    }

    /// <summary>
    /// True for Graph's 403, judged by the response status code.
    /// </summary>
    internal static bool IsForbidden(ODataError ex) => ex.ResponseStatusCode == 403;
}
