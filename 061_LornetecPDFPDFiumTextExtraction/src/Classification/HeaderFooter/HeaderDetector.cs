using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.DataStructures;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
namespace Lornetec.PDF.PDFiumTextExtraction.Classification.HeaderFooter
{
    public static class HeaderDetector
    {
        public static void DetectHeaders(IList<PageState> states)
        {
            ExtractHeaderCandidates(states);
            ScoreHeaderCandidates(states);
        }
        /// <summary>
        /// Collect the header candidates of each page. The candidate matched from neighbouring pages is always
        /// included and marked as the strongest one.
        /// </summary>
        private static void ExtractHeaderCandidates(IList<PageState> states)
        {
            var (candidates, candidatesPerState) = NearestHeaderCandidatesPerState(states);
            foreach (var (state, headerCandidate) in EnumerableExtensions.Zip(states, candidatesPerState))
            {
                var newCandidates = DocStructureHeaderCandidates(state, candidates).ToList();
                newCandidates = AbsoluteHeaderCandidates(state, newCandidates).ToList();
                // The neighbour-matched candidate is kept even when both filters dropped it.
                if (newCandidates.All(c => c.UniqueId != headerCandidate.UniqueId))
                {
                    newCandidates.Add(headerCandidate);
                }

                // Each page gets its own clones so per-page scores do not leak between pages. true
                // marks the strongest candidate.
                state.HeaderCandidates = newCandidates
                    .Select(c => c.UniqueId == headerCandidate.UniqueId ? c.Clone(true) : c.Clone(false))
                    .ToList();
            }
        }
        private static (IReadOnlyList<Candidate> candidates, IList<Candidate> perState)
            NearestHeaderCandidatesPerState(IList<PageState> states)
        {
            // The tree is keyed by depth. The null candidate at depth 0 is inserted first, so it
            // is the first element of tree.ToList(), which both candidate filters assert.
            var tree = new BalancedBinaryTree<Candidate, float>(1);
            var candidatesMap = new List<Candidate>();
            var nullCandidate = new Candidate(ClassType.Header, 0, "0", false, null);
            tree.Insert(nullCandidate);
            foreach (var state in states)
            {
                var candidate = state.InitialHeaderCandidateFromNeighbourMatching();
                //  We cannot feasibly match this page with any other page just based on presence
                //  of a header.
                if (candidate.Depth == 0)
                {
                    candidatesMap.Add(nullCandidate);
                    continue;
                }
                var insertedCandidates = tree
                    .ValuesInRange(
                        Math.Max(candidate.Depth - 5, 1),
                        candidate.Depth + 5)
                    .Where(c =>
                        candidate.Fonts.IsSubsetOf(c.Fonts)
                        || candidate.Fonts.IsSupersetOf(c.Fonts))
                    .ToList();
                if (!insertedCandidates.Any())
                {
                    tree.Insert(candidate);
                    candidatesMap.Add(candidate);
                }
                else
                {
                    var insertedCandidate = insertedCandidates.ArgMin(c => Math.Abs(c.Depth - candidate.Depth));
                    // The fonts merge into the shared candidate, so later pages are compared
                    // against the widened font set.
                    insertedCandidate.Fonts.UnionWith(candidate.Fonts);
                    candidatesMap.Add(insertedCandidate);
                }
            }
            return (tree.ToList(), candidatesMap);
        }

        /// <summary>
        /// Potential header candidates based on the vertical location of each candidate relative to the text bounds
        /// and the absolute header cutoff of the page. Only candidates whose fonts match the lines above them are
        /// returned.
        /// </summary>
        private static IEnumerable<Candidate> AbsoluteHeaderCandidates(
            PageState state,
            IList<Candidate> candidates)
        {
            var nullCandidate = candidates.First();
            Assert.That(nullCandidate.Depth == 0, "nullCandidate.Depth == 0");
            yield return nullCandidate;
            if (state.TextBounds == null) yield break;
            var boundsTop = state.TextBounds.Top;
            var cutoff = state.AbsoluteHeaderCutoff;
            foreach (var candidate in candidates.Skip(1))
            {
                // Candidates come in ascending depth, so those above the text top are skipped and
                // everything after the first one past the cutoff is deeper as well.
                if (0 < candidate.Depth && candidate.Depth < boundsTop) continue;
                if (candidate.Depth > cutoff) yield break;
                if (!MatchesFonts(state, candidate)) continue;
                yield return candidate;
            }
        }

        private static bool MatchesFonts(PageState state, Candidate candidate)
        {
            // This reads lines from the top down to the first line whose lower bound reaches the
            // candidate's depth.
            var lines = state.Lines.TakeWhile(l => l.VerticalBoundsWithLeeway().Item2 < candidate.Depth);
            var matchingFontCount = 0;
            var unmatchedFontCount = 0;
            var previousWasUnmatched = false;
            foreach (var fontKey in lines.SelectMany(l => l.FontKeys))
            {
                if (candidate.Fonts.Contains(fontKey))
                {
                    matchingFontCount++;
                    previousWasUnmatched = false;
                }
                else
                {
                    unmatchedFontCount++;
                    // A second font that is not in the candidate rejects it outright.
                    if (unmatchedFontCount >= 2) return false;
                    previousWasUnmatched = true;
                }
            }

            // The last font above the boundary must belong to the candidate, so the boundary
            // cannot sit right after foreign text.
            if (previousWasUnmatched) return false;
            return matchingFontCount > unmatchedFontCount;
        }

        /// <summary>
        /// The header candidates based on the visual structure of the document. Candidates that lie strictly within
        /// the vertical bounds of one of the page's header line groups are left out.
        /// </summary>
        private static IEnumerable<Candidate> DocStructureHeaderCandidates(PageState state, IReadOnlyList<Candidate> candidates)
        {
            var nullCandidate = candidates[0];
            Assert.That(nullCandidate.Depth == 0, "nullCandidate.Depth == 0");
            yield return nullCandidate;
            using var headerGroups = state.HeaderLineGroups.GetEnumerator();
            using var remaining = candidates.Skip(1).GetEnumerator();
            // Without header line groups, every candidate passes unfiltered.
            if (!headerGroups.MoveNext())
            {
                while (remaining.MoveNext()) yield return remaining.Current;
                yield break;
            }
            var (top, bottom) = headerGroups.Current.VerticalBoundsWithLeeway();
            while (remaining.MoveNext())
            {
                var candidate = remaining.Current;
                // Candidates and groups are both walked in ascending depth, so the walk advances
                // groups until one reaches down to the candidate.
                while (candidate.Depth > bottom)
                {
                    if (!headerGroups.MoveNext())
                    {
                        // Once the groups are exhausted, this and all remaining candidates lie
                        // below every group and pass.
                        yield return candidate;
                        while (remaining.MoveNext()) yield return remaining.Current;
                        yield break;
                    }
                    (top, bottom) = headerGroups.Current.VerticalBoundsWithLeeway();
                }
                // The bounds are strict, so a candidate exactly on a group edge is kept.
                if (top < candidate.Depth && candidate.Depth < bottom) continue;
                yield return candidate;
            }
        }

        /// <summary>
        /// Rank candidates by position on the page. Candidates closer to the top of the page (relative to the
        /// page height) score higher; those below 40% of the page height score nothing.
        /// </summary>
        private static void DepthScoreHeaderCandidates(IEnumerable<PageState> states)
        {
            foreach (var state in states)
            {
                foreach (var candidate in state.HeaderCandidates)
                {
                    var depth = candidate.Depth;
                    var height = state.PageSize.Height;
                    if (depth <= .2 * height)
                    {
                        candidate.DepthScore = 1.0f + (depth / height);
                        continue;
                    }

                    if (depth <= .4 * height)
                    {
                        // Falls linearly from 1.2 at 20% of the page height to 0 at 40%, so it
                        // joins the first branch at 1.2. With height 800 and depth 240: 1.2 * (1 -
                        // 80 / 160) = 0.6.
                        candidate.DepthScore = 1.2f * (1.0f - (depth - .2f * height) / (.2f * height));
                        continue;
                    }

                    candidate.DepthScore = 0;
                }
            }
        }

        /// <summary>
        /// Rank candidates by the amount of pages in which they are matched. Candidates within the page's header
        /// text depth get extra weight when the document has structure or when they are the strongest candidate.
        /// </summary>
        /// <remarks>
        /// The null candidate gets a fixed score depending on the page count, so it can be selected when it is not
        /// possible to extract a header for a given page.
        /// </remarks>
        private static void GlobalScoreHeaderCandidates(IList<PageState> states, bool hasStructure)
        {
            var strongestBonus = hasStructure ? 1 : 0;
            var candidateCounts = new DefaultDictionary<string, float>();
            foreach (var state in states)
            {
                var cutoff = state.MaxDepthToHeaderTextMatch();
                foreach (var candidate in state.HeaderCandidates)
                {
                    if (candidate.UniqueId == "0") continue;
                    if (candidate.Depth <= cutoff)
                    {
                        var isStrongest = candidate.IsStrongest ? 1 : 0;
                        // Inside the header text depth, a candidate earns 1, plus 1 when the
                        // document has structure, plus 1 when it is this page's strongest
                        // candidate, so at most 3 per page. Deeper candidates earn 0.5.
                        candidateCounts[candidate.UniqueId] += 1 + strongestBonus + isStrongest;
                    }
                    else
                    {
                        candidateCounts[candidate.UniqueId] += .5f;
                    }
                }
            }
            // The null candidate's count depends only on page count and is clamped to [5, 15]. For
            // example, 9 pages give 5, 30 pages give 10 and 60 pages give 15.
            candidateCounts["0"] = Math.Min(15.0f, Math.Max(5.0f, states.Count / 3.0f));
            foreach (var state in states)
            {
                foreach (var candidate in state.HeaderCandidates)
                {
                    // The cap of 20 keeps long documents from letting one frequent candidate
                    // outweigh the depth and run scores without limit.
                    candidate.GlobalScore = Math.Min(20.0f, candidateCounts[candidate.UniqueId]);
                }
            }
        }

        /// <summary>
        /// Rank candidates by how long the runs of consecutive pages are in which they are matched, counted
        /// forwards and backwards. The null candidate gets no run score.
        /// </summary>
        private static void RunScoreHeaderCandidates(IList<PageState> states, bool hasStructure)
        {
            ScoreRunHeaderCandidates(states);
            ScoreRunHeaderCandidates(states.Reverse());

            var candidateBonus = hasStructure ? 8 : 4;
            foreach (var state in states)
            {
                Assert.That(state.HeaderCandidates[0].UniqueId == "0", "state.HeaderCandidates[0].UniqueId == \"0\"");
                state.HeaderCandidates[0].RunScore = 0;
                foreach (var candidate in state.HeaderCandidates.Skip(1))
                {
                    // RunScore is summed forwards and backwards, so a page counts itself twice;
                    // the -1 removes one of those counts, and the run is capped at 8 before it is
                    // divided. Starting from zero, a non-strongest candidate on three consecutive
                    // pages gets 2 + 2 = 4 on the middle page, giving (4 - 1) / 4 = 0.75 without
                    // structure.
                    candidate.RunScore = Math.Min(8.0f, candidate.RunScore - 1) / candidateBonus;
                }
            }
        }

        private static void ScoreRunHeaderCandidates(IEnumerable<PageState> states)
        {
            var prev = new Dictionary<string, int>();
            foreach (var state in states)
            {
                var newCandidates = new Dictionary<string, int>();
                foreach (var candidate in state.HeaderCandidates)
                {
                    var isStrongest = candidate.IsStrongest ? 2 : 1;
                    // prev holds only the previous page's candidates, so a run resets as soon as a
                    // candidate is missing from one page. A strongest candidate adds 2 per page
                    // instead of 1.
                    var val = isStrongest + prev.GetValueOrDefault(candidate.UniqueId);
                    newCandidates[candidate.UniqueId] = val;
                    candidate.RunScore += val;
                }
                prev = newCandidates;
            }
        }

        private static void NullCandidateBoost(ICollection<PageState> states)
        {
            var notWithHeaderCount = states.Sum(pageState => pageState.FinalHeaderCandidate().UniqueId == "0" ? 1 : 0);
            // The boost applies only when more than max(3, 60% of pages) end up without a header.
            // With 10 pages, 7 are needed. It then forces the null candidate on every page.
            if (notWithHeaderCount <= Math.Max(3, .6 * states.Count)) return;
            foreach (var state in states)
            {
                Assert.That(state.HeaderCandidates[0].UniqueId == "0", "state.HeaderCandidates[0].UniqueId == \"0\"");
                state.HeaderCandidates[0].GlobalScore = int.MaxValue;
            }
        }

        private static void ScoreHeaderCandidates(IList<PageState> states)
        {
            var hasStructure = states.HasDocumentStructure(ClassType.Header);
            DepthScoreHeaderCandidates(states);
            GlobalScoreHeaderCandidates(states, hasStructure);
            RunScoreHeaderCandidates(states, hasStructure);
            // This runs last because it reads each page's final candidate, which depends on the
            // scores set above.
            NullCandidateBoost(states);
        }
    }
}
