/*
 * Recomputes Find hits for a document version from its page text and falls back to the stored hits
 * whenever fresh hits can't be produced. When the text source reports Ready, all pages are read,
 * the input is rebased onto them and searched. If the search results are markable, hits from a
 * carried version may be aligned in before merging. Any other path, including an exception,
 * returns the stored hits.
 */
using Lornetec.Bind.Engine.Redaction;
using Lornetec.Bind.Engine.Views;
using Lornetec.Bind.Text;
using Lornetec.Bind.Worker.Contracts;

namespace Lornetec.Bind.Engine.Operations;

internal sealed partial class OperationEngine : IViewLog, IUndoQuery
{
    /// <summary>
    /// Reads every page into memory before returning, with no way to cancel.
    /// </summary>
    private static async ValueTask<IReadOnlyList<PageText>> ReadPagesAsync(IPageTextSource text, DocumentVersionRef version, string sha256)
    {
        var pages = new List<PageText>();
        await foreach (var page in text.Pages(version, sha256, CancellationToken.None).ConfigureAwait(false))
            pages.Add(page);
        return pages;
    }

    /// <summary>
    /// Re-derives the Find hits on the document's current text when that text is ready, carrying them over from an earlier version when there is
    /// one. When the text is not ready or the re-derivation fails, the stored hits are copied as they are.
    /// </summary>
    private static async ValueTask<FindResult> RederiveFindsAsync(IPageTextSource? text, FindInput input, ICarryAligner? aligner)
    {
        // Declared outside the try so the fallback can still report a Preparing state after an
        // exception.
        var preparing = false;
        try
        {
            var availability = text is null
                ? null
                : await text.Availability(input.Version(), input.Sha256, CancellationToken.None).ConfigureAwait(false);
            preparing = availability is TextAvailability.Preparing;
            // The `is var` patterns always match and only bind the awaited values, so this branch
            // depends only on availability being Ready.
            if (availability is TextAvailability.Ready
                && await ReadPagesAsync(text!, input.Version(), input.Sha256).ConfigureAwait(false) is var pages
                && await RebaseAsync(text!, input, pages).ConfigureAwait(false) is var rebased)
            {
                var searched = Searched(rebased, pages);
                // When the results aren't markable, control falls through to the stored-hit
                // fallback.
                if (FindRunner.Markable(searched.Select(s => s.Item2)))
                {
                    // A carried SourceVersion of zero skips reading carried pages and alignment,
                    // so carry stays null.
                    var carriedPages = input.CarriedVersion().SourceVersion == 0
                        ? null
                        : await ReadCarriedPagesAsync(text!, input.CarriedVersion(), input.CarriedSha256).ConfigureAwait(false);
                    var carry = carriedPages is null
                        ? null
                        : await AlignCarryAsync(aligner, input, carriedPages, pages).ConfigureAwait(false);
                    // The fallback passes preparing in the second slot; this path passes false.
                    return new FindResult(MergeHits(rebased, searched, carriedPages, carry), false, rebased);
                }
            }
        }
        catch (Exception ex)
        {
            Log.Warn(
                $"re-deriving Find hits on {input.Version().DocumentId} v{input.Version().SourceVersion} copies them\n"
                + FailureCause.Of(ex));
        }
        return new FindResult([.. input.StoredHits().Select(ToHitEntry)], preparing, input);
    }
}
