/*
 * Chooses and scores possible footer boundaries for every page, starting from one initial guess
 * per page. The guesses from all pages are first pooled into shared candidates: guesses within 5
 * units of depth whose font sets nest are merged. Each page then keeps the pooled candidates that
 * do not cut through its footer line groups and that pass its depth limits, plus its own guess,
 * which is marked strongest. Pages get clones, so the depth, global and run scores written later
 * stay per page, while UniqueId links the same candidate across pages. The depth-0 candidate with
 * id "0" fills in for pages without a guess and is first in every page's list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.DataStructures;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.PDFiumTextExtraction.Classification.HeaderFooter
{
    public static class FooterDetector
    {
        /// <summary>
        /// The odd/even flag is computed once so that filtering and scoring agree. Candidate lists
        /// must exist before ComputeScores runs, because every score pass reads FooterCandidates.
        /// </summary>
        public static void DetectFooters(IList<PageState> states)
        {
            var hasOddEvenPages = states.OddEvenPagesExist(ClassType.Footer);
            UpdateCandidateLists(states, hasOddEvenPages);
            ComputeScores(states, hasOddEvenPages);
        }
        
        private static void UpdateCandidateLists(IList<PageState> states, bool hasOddEvenPages)
        {
            var (distinctCandidates, perPageCandidates) = FindGlobalCandidates(states);

            // FindGlobalCandidates adds exactly one entry per page, in page order, so Zip pairs
            // each page with the pooled candidate its own guess mapped to.
            foreach (var (pageState, candidate) in EnumerableExtensions.Zip(states, perPageCandidates))
            {
                var finalCandidates = FindMatchingFooters(pageState, distinctCandidates).ToList();
                // Both steps pass the depth-0 placeholder through first, so it stays at index 0,
                // which the score passes assert.
                finalCandidates = FilterFooterCandidates(pageState, finalCandidates, hasOddEvenPages).ToList();

                // Add the candidate that was identified for this page, if it wasn't already
                // present in the final candidate list.
                if (finalCandidates.All(c => c.UniqueId != candidate.UniqueId))
                {
                    finalCandidates.Add(candidate);
                }

                // Clones are needed because the score fields are written per page, while the
                // pooled candidate objects are shared by every page that matched them.
                pageState.FooterCandidates = finalCandidates
                    .Select(
                        c => c.UniqueId == candidate.UniqueId
                            ? c.Clone(isStrongest: true)
                            : c.Clone(isStrongest: false))
                    .ToList();
            }
        }
        
        private static (IReadOnlyList<Candidate>, IList<Candidate>) FindGlobalCandidates(IList<PageState> states)
        {
            var tree = new BalancedBinaryTree<Candidate, float>(1);
            var candidates = new List<Candidate>();

            // The placeholder sits at key 0 in the tree, so it leads the pooled list. The range
            // search below starts at 1, so no guess is ever merged into it.
            var nullCandidate = new Candidate(ClassType.Footer, 0f, "0", false, null, 0f, 0f);
            tree.Insert(nullCandidate);

            foreach (var state in states)
            {
                var candidate = state.InitialFooterCandidateFromNeighbourMatching();
                
                if (candidate.Depth == 0f)
                {
                    candidates.Add(nullCandidate);
                    continue;
                }

                // For example, a guess at depth 30 searches depths 25 to 35. It only matches
                // pooled candidates whose font set contains its own or is contained by it.
                var nearbyCandidates = tree
                    .ValuesInRange(
                        Math.Max(candidate.Depth - 5f, 1f),
                        candidate.Depth + 5f
                    )
                    .Where(c => candidate.Fonts.IsSubsetOf(c.Fonts) ||
                        candidate.Fonts.IsSupersetOf(c.Fonts)
                    )
                    .ToList();
                if (!nearbyCandidates.Any())
                {
                    tree.Insert(candidate);
                    candidates.Add(candidate);
                    continue;
                }

                // For example, pooled depths 27 and 34 against a guess at 30 give distances 3 and
                // 4, so the guess joins 27.
                var closestCandidate = nearbyCandidates.ArgMin(c => Math.Abs(c.Depth - candidate.Depth));
                // This widens the shared candidate's fonts in place. Later pages are compared
                // against the widened set, so the pooling depends on page order.
                closestCandidate.Fonts.UnionWith(candidate.Fonts);
                candidates.Add(closestCandidate);
            }

            // Callers rely on this list starting with the depth-0 placeholder and rising in depth
            // after it.
            return (tree.ToList(), candidates);
        }

        /// <summary>
        /// Yields the placeholder, then the candidates that suit this page's geometry. A page
        /// without TextBounds keeps only the placeholder.
        /// </summary>
        private static IEnumerable<Candidate> FilterFooterCandidates(
            PageState state,
            IList<Candidate> candidates,
            bool hasOddEvenPages)
        {
            var nullCandidate = candidates.First();
            Assert.That(
                nullCandidate.Depth == 0,
                $"{nameof(nullCandidate)}.Depth == 0"
            );
            yield return nullCandidate;

            if (state.TextBounds == null)
            {
                yield break;
            }

            // This is the page height minus the bottom of the text bounds. A candidate shallower
            // than this gap is skipped.
            var distanceFromBottom = state.PageSize.Height - state.TextBounds.Bottom;
            var evenPageCutoff = state.AbsoluteFooterCutoff;
            var maxFooterDepth = state.MaxDepthToFooterTextMatch();
            
            foreach (Candidate candidate in candidates.Skip(1))
            {
                if (candidate.Depth > 0 && candidate.Depth < distanceFromBottom)
                {
                    continue;
                }

                // Input rises in depth, so once one candidate passes the page's cutoff, all later
                // ones would too. The loop stops here instead of continuing.
                if (candidate.Depth > evenPageCutoff)
                {
                    yield break;
                }

                // With odd/even pages, the font-prefix test replaces the MaxDepthToFooterTextMatch
                // limit.
                if (hasOddEvenPages)
                {
                    if (!HasValidFirstPagePrefix(state, candidate))
                    {
                        continue;
                    }

                    yield return candidate;
                    continue;
                }

                if (candidate.Depth >= maxFooterDepth)
                {
                    continue;
                }

                yield return candidate;
            }
        }
        
        /// <summary>
        /// Walks the footer line groups and the candidates together without rewinding, and drops
        /// any candidate whose position lands inside a group. A group passed over for one candidate
        /// is never checked against later ones.
        /// </summary>
        private static IEnumerable<Candidate> FindMatchingFooters(
            PageState state,
            IReadOnlyList<Candidate> candidates)
        {
            var nullCandidate = candidates[0];
            Assert.That(
                nullCandidate.Depth == 0,
                $"{nameof(nullCandidate)}.Depth == 0"
            );
            yield return nullCandidate;

            using (var lineGroups = state.FooterLineGroups.GetEnumerator())
            using (var remaining = candidates.Skip(1).GetEnumerator())
            {
                // With no line groups there is nothing to cut through, so every candidate passes.
                if (!lineGroups.MoveNext())
                {
                    while (remaining.MoveNext())
                    {
                        yield return remaining.Current;
                    }
                    yield break;
                }

                var (top, bottom) = lineGroups.Current.VerticalBoundsWithLeeway();

                while (remaining.MoveNext())
                {
                    var candidate = remaining.Current;

                    // Moves to the next group while the candidate's position lies above the
                    // current group's top. Once the groups run out, this candidate and every
                    // remaining one pass unchecked.
                    while (state.PageSize.Height - candidate.Depth < top)
                    {
                        if (!lineGroups.MoveNext())
                        {
                            yield return candidate;
                            while (remaining.MoveNext())
                            {
                                yield return remaining.Current;
                            }
                            yield break;
                        }

                        (top, bottom) = lineGroups.Current.VerticalBoundsWithLeeway();
                    }

                    var position = state.PageSize.Height - candidate.Depth;
                    // For example, with page height 800 and depth 50 the position is 750. A group
                    // with bounds (740, 760) contains it, so the candidate is dropped. Equal
                    // values at either bound do not count as inside.
                    if (top < position && position < bottom)
                    {
                        continue;
                    }

                    yield return candidate;
                }
            }
        }

        /// <summary>
        /// Collects the font keys of the lines below the candidate's boundary, walking from the
        /// last line backwards. The counts are per font key, even though the variables are named
        /// after lines.
        /// </summary>
        private static bool HasValidFirstPagePrefix(
            PageState state,
            Candidate candidate)
        {
            var candidateLines = 0;
            var dissimilarLines = 0;
            
            var possibleFirstLine = false;
            foreach (
                var fontkey in
                state.Lines
                    .EnumerateReversed()
                    .TakeWhile(
                        line => 
                            line.VerticalBoundsWithLeeway().Item1 > state.PageSize.Height - candidate.Depth
                    )
                    .SelectMany(line => line.FontKeys)
            )
            {
                if (candidate.Fonts.Contains(fontkey))
                {
                    candidateLines++;
                    possibleFirstLine = false;
                }
                else
                {
                    dissimilarLines++;
                    // A second key outside the candidate's fonts rejects the candidate at once.
                    if (dissimilarLines >= 2)
                    {
                        return false;
                    }
                    possibleFirstLine = true;
                }
            }

            // Passes only if the last key seen (the topmost in this reversed walk) matched and
            // matches outnumber mismatches. For example, keys [A, A, X] with X foreign fail; [X,
            // A, A] pass, 2 to 1. An empty zone fails, since 0 > 0 is false.
            return !possibleFirstLine && candidateLines > dissimilarLines;
        }

        private static void ComputeScores(IList<PageState> states, bool hasOddEvenPages)
        {
            ComputeDepthScores(states);
            PopulateGlobalFooterScores(states, hasOddEvenPages);
            PopulateRunScores(states, hasOddEvenPages);
            BoostGloballySelectedFooters(states);
        }

        private static void ComputeDepthScores(IEnumerable<PageState> states)
        {
            foreach (var state in states)
            {
                foreach (var candidate in state.FooterCandidates)
                {
                    var depth = candidate.Depth;
                    var height = state.PageSize.Height;

                    // For example, with height 800: depth 80 scores 1.1, and the cutoff 160 scores
                    // 1.2. Depth 240 scores 1.2 × (1 − 80/160) = 0.6, falling to 0 at depth 320.
                    // The placeholder at depth 0 scores 1.
                    switch (depth)
                    {
                        case var _ when depth <= 0.2 * height:
                            candidate.DepthScore = 1 + depth / height;
                            break;
                        case var _ when depth <= 0.4 * height:
                            candidate.DepthScore = 1.2f * (1 - (depth - 0.2f * height) / (0.2f * height));
                            break;
                        default:
                            candidate.DepthScore = 0;
                            break;
                    }
                }
            }
        }

        private static void PopulateGlobalFooterScores(
            IList<PageState> states,
            bool hasOddEvenPages)
        {
            // Despite its name, this is a bonus of 1 that each in-limit appearance earns when
            // odd/even pages exist.
            var maxDepth = hasOddEvenPages ? 1 : 0;
            var scores = new DefaultDictionary<string, float>();

            foreach (var state in states)
            {
                var stateMaxDepth = state.MaxDepthToFooterTextMatch();

                foreach (var candidate in state.FooterCandidates)
                {
                    if (candidate.UniqueId == "0")
                    {
                        continue;
                    }
                    if (candidate.Depth > stateMaxDepth)
                    {
                        // An appearance deeper than the page's text-match limit adds only half a
                        // point.
                        scores[candidate.UniqueId] += 0.5f;
                        continue;
                    }
                    scores[candidate.UniqueId] += 1 +
                        maxDepth +
                        (candidate.IsStrongest ? 1 : 0);
                }
            }
            // The placeholder's score does not come from its appearances. It is the page count
            // divided by 3, clamped to 5–15; for example, 30 pages give 10.
            scores["0"] = Math.Min(15, Math.Max(5, states.Count / 3f));
            foreach (var state in states)
            {
                foreach (var candidate in state.FooterCandidates)
                {
                    // Each page's copy gets the shared total, capped at 20. For example, strongest
                    // on 12 pages with no odd/even bonus gives 24, which caps to 20.
                    candidate.GlobalScore = Math.Min(20, scores[candidate.UniqueId]);
                }
            }
        }

        private static void PopulateRunScores(
            IList<PageState> states,
            bool hasOddEvenPages)
        {
            PopulateRunScoresHelper(states);
            // LINQ Reverse gives a backward sequence without reordering states, so each candidate
            // collects its run length from both directions.
            PopulateRunScoresHelper(states.Reverse());
            
            var coefficient = hasOddEvenPages ? 8 : 4;

            foreach (var state in states)
            {
                Assert.That(
                    state.FooterCandidates[0].UniqueId == "0",
                    $"{nameof(state)}.{nameof(state.FooterCandidates)}[0].{nameof(Candidate.UniqueId)} == \"0\""
                );
                state.FooterCandidates[0].RunScore = 0;
                foreach (var candidate in state.FooterCandidates.Skip(1))
                {
                    // The placeholder gets no run credit. The others take their combined run minus
                    // 1, capped at 8, and divide by 8 with odd/even pages or by 4 without.
                    candidate.RunScore = Math.Min(8, candidate.RunScore - 1)
                        / coefficient;
                }
            }
        }

        private static void PopulateRunScoresHelper(IEnumerable<PageState> states)
        {
            var previousPageRuns = new Dictionary<string, int>();
            foreach (var state in states)
            {
                var pageRuns = new Dictionary<string, int>();
                foreach (var candidate in state.FooterCandidates)
                {
                    // A run counts 2 on a page where the candidate is strongest and 1 otherwise,
                    // added to its value on the previous page. Only the current page's ids are
                    // carried forward, so a gap resets the run. For example, three consecutive
                    // non-strongest pages get 1, 2, 3 forwards and 3, 2, 1 backwards, adding 4 to
                    // each.
                    var run =
                        (candidate.IsStrongest ? 2 : 1) +
                        previousPageRuns.GetValueOrDefault(candidate.UniqueId);
                    pageRuns[candidate.UniqueId] = run;
                    candidate.RunScore += run;
                }
                previousPageRuns = pageRuns;
            }
        }

        private static void BoostGloballySelectedFooters(ICollection<PageState> states)
        {
            // For example, with 10 pages the threshold is max(3, 6) = 6. So 7 or more pages whose
            // final choice is the placeholder are needed to boost it everywhere.
            if (states.Sum(state => state.FinalFooterCandidate().UniqueId == "0" ? 1 : 0)
                <= Math.Max(3, 0.6 * states.Count))
            {
                return;
            }    
            foreach (var state in states)
            {
                Assert.That(
                    state.FooterCandidates[0].UniqueId == "0",
                    $"{nameof(state)}.{nameof(state.FooterCandidates)}[0].{nameof(Candidate.UniqueId)} == \"0\""
                );
                state.FooterCandidates[0].GlobalScore = int.MaxValue;
            }
        }
    }
}
