using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using NetDocuments.Client.COM;

namespace Lornetec.Dms.NetDocuments.NdItems;

/// <summary>Pure batch-settlement helpers for the NetDocuments desktop-client callback pairing.</summary>
public static class NetDocsImportOutcomes
{
    /// <summary>The failure reason reported for a request with no matching callback.</summary>
    public const string NoResultReported =
        "NetDocuments did not report a result for this file.";

    /// <summary>Blocks until <paramref name="expectedCount"/> results are collected, or the grace
    /// expires, and returns whether they all arrived.</summary>
    /// <param name="resultsByLocalPath">The callback dictionary, read-only.</param>
    /// <param name="expectedCount">How many results to wait for.</param>
    /// <param name="grace">How long to wait for the stragglers.</param>
    /// <returns><c>true</c> if every expected result arrived within the grace.</returns>
    public static bool WaitForAllResults(
        IReadOnlyDictionary<string, ExtensibilityResult> resultsByLocalPath,
        int expectedCount,
        TimeSpan grace) =>
        SpinWait.SpinUntil(() => resultsByLocalPath.Count >= expectedCount, grace);

    /// <summary>Maps one raw extensibility result to the outcome for its document.</summary>
    /// <param name="localDocumentPath">The document's requested path.</param>
    /// <param name="result">The result NetDocuments reported.</param>
    /// <returns>
    /// <see cref="ExtensibilityResult.Success"/> → success. Any other value maps to a failure
    /// that names the NetDocuments result.
    /// </returns>
    public static NetDocsImportOutcome ToOutcome(
        string localDocumentPath,
        ExtensibilityResult result) =>
        result == ExtensibilityResult.Success
            ? new NetDocsImportOutcome(localDocumentPath, true, null)
            : new NetDocsImportOutcome(
                localDocumentPath,
                false,
                $"NetDocuments import failed: {result}.");

    /// <summary>Produces exactly one outcome per requested item — never omitting one, whether or
    /// not its callback arrived.</summary>
    /// <param name="requested">The requested imports, read-only.</param>
    /// <param name="resultsByLocalPath">The callback dictionary, read-only, keyed by local path.</param>
    /// <returns>One outcome per requested item, in request order.</returns>
    /// <remarks>
    /// <para>
    /// Pairing is by local-path key, not event count: the callback dictionary holds only the
    /// paths it actually reported, and every requested path missing from it is reported as a
    /// failure naming that reason.
    /// </para>
    /// <para>
    /// Path comparison is OrdinalIgnoreCase on absolute paths, falling back to a file-name
    /// comparison when the full path has no match — so a differently cased drive or
    /// folder letter still pairs.
    /// </para>
    /// <para>
    /// A file name shared by two or more requested items, or by two or more callback keys, is
    /// never used for the fallback pairing; such items pair only by their full path.
    /// </para>
    /// </remarks>
    public static IReadOnlyList<NetDocsImportOutcome> Reconcile(
        IReadOnlyList<NetDocsImportItem> requested,
        IReadOnlyDictionary<string, ExtensibilityResult> resultsByLocalPath)
    {
        // Full-path key set, plus a file-name key set of every callback key as the fallback.
        // A file name seen more than once is marked ambiguous.
        var byFullPath = new Dictionary<string, ExtensibilityResult>(StringComparer.OrdinalIgnoreCase);
        // Maps each callback key's file name to its result; only the first result for a name is
        // kept.
        var byFileName = new Dictionary<string, ExtensibilityResult>(StringComparer.OrdinalIgnoreCase);
        // File names that cannot be used for fallback pairing, because two callback keys or two
        // requests share them.
        var ambiguous = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        static string FullPath(string path)
        {
            try
            {
                // Normalises the path so that forms such as relative segments compare equal to the
                // absolute key.
                return Path.GetFullPath(path);
            }
            catch (ArgumentException)
            {
                // A path the framework rejects is compared as given instead of failing the whole
                // batch.
                return path;
            }
        }

        static string FileName(string path)
        {
            try
            {
                return Path.GetFileName(path);
            }
            catch (ArgumentException)
            {
                // On rejection the whole string stands in as the name, so it can still match the
                // same raw key.
                return path;
            }
        }

        foreach (var entry in resultsByLocalPath)
        {
            // Two keys that normalise to the same full path collapse into one entry, and the later
            // one wins.
            byFullPath[FullPath(entry.Key)] = entry.Value;

            var fileName = FileName(entry.Key);

            // A second callback with the same name makes that name ambiguous. The first result
            // stays in byFileName but is never used.
            if (!byFileName.TryAdd(fileName, entry.Value))
                ambiguous.Add(fileName);
        }

        // Register every requested file name before pairing any, so a file name shared by two
        // requests is ambiguous whatever their order.
        var requestedFileNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var item in requested)
        {
            var itemFileName = FileName(item.LocalDocumentPath);

            // Marks a name shared by two requests, e.g. two "a.docx" files in different folders,
            // so neither is paired by name alone.
            if (!requestedFileNames.Add(itemFileName))
                ambiguous.Add(itemFileName);
        }

        // Pre-sized because exactly one outcome is added per request.
        var outcomes = new List<NetDocsImportOutcome>(requested.Count);

        foreach (var item in requested)
        {
            // An exact full-path match always wins, even when the file name is ambiguous.
            if (byFullPath.TryGetValue(FullPath(item.LocalDocumentPath), out var result))
            {
                outcomes.Add(ToOutcome(item.LocalDocumentPath, result));

                // Skip the fallback so the item gets exactly one outcome.
                continue;
            }

            // Full-path miss — fall back to the file name only when it is unambiguous.
            var fileName = FileName(item.LocalDocumentPath);

            // If there is no unambiguous name match, the item fails with NoResultReported rather
            // than being left out. Its callback, if any, may still be reported by its full path.
            outcomes.Add(
                !ambiguous.Contains(fileName) && byFileName.TryGetValue(fileName, out var fallback)
                    ? ToOutcome(item.LocalDocumentPath, fallback)
                    : new NetDocsImportOutcome(
                        item.LocalDocumentPath,
                        false,
                        NoResultReported));
        }

        // Results whose key matches no request are ignored. Count and order follow requested, not
        // the callbacks.
        return outcomes;
    }
}
