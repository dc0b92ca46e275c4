/*
 * Groups a page's PDFium text characters, taken in stream order, into word or line fragments. Each
 * public entry point builds a character join predicate and a fragment merge predicate from a
 * page-size ratio. SplitIntoFragments streams characters into runs using two working lists, and
 * MergeFragments then combines runs through a ring of up to 32 recent fragments. The
 * rotation-aware variants first cut the stream wherever RotationGroup changes and fragment each
 * run on its own. The line variant then concatenates neighbouring fragments of close,
 * non-axis-aligned rotation groups unless the page has more than MaximumFragmentThreshold
 * fragments, and line results drop fragments made only of whitespace.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.PDFium;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.PDFiumTextExtraction.Fragments
{
    public static partial class Fragmentation
    {
        /// <summary>
        /// Allow a maximum of <see cref="MaximumFragmentThreshold"/> lines
        /// to be joined across neighbouring rotation groups on a page.
        /// Above it, the initial fragments are returned as they are.
        /// </summary>
        public const int MaximumFragmentThreshold = 2000;

        /// <summary>
        /// Decides whether secondTextCharacter may continue a fragment that ends with
        /// firstTextCharacter; every caller passes the earlier character of the stream first and
        /// the incoming one second.
        /// </summary>
        private delegate bool CharacterJoinPredicate(
            PDFiumDocument.TextCharacter firstTextCharacter,
            PDFiumDocument.TextCharacter secondTextCharacter);

        /// <summary>
        /// Word fragments for the whole character stream at once, without cutting it by rotation
        /// group; both stages are iterators, so nothing is computed until the result is enumerated.
        /// </summary>
        public static IEnumerable<Fragment> GroupAdjacentCharactersIntoWordFragments(
            this IEnumerable<PDFiumDocument.TextCharacter> textCharacters,
            Size pageSize)
        {
            // Every distance and guessed font size in the predicates is multiplied by this ratio,
            // so their fixed thresholds compare values on one common scale.
            var pageSizeRatio = TextExtractionUtilities.A4PageSizeRatio(pageSize);

            var shouldJoinCharacters = WordCharacterJoinPredicate(pageSizeRatio);
            var shouldMergeFragments = WordFragmentMergePredicate();
            var enumerable = SplitIntoFragments(
                textCharacters,
                shouldJoinCharacters);

            return MergeFragments(
                enumerable,
                shouldMergeFragments,
                pageSizeRatio);
        }

        /// <summary>
        /// Line fragments use the looser line thresholds for joining characters and the geometric
        /// line merge predicate, which needs the page ratio to guess fragment font sizes.
        /// </summary>
        public static IEnumerable<Fragment> GroupAdjacentCharactersIntoLineFragments(
            this IEnumerable<PDFiumDocument.TextCharacter> textCharacters,
            Size pageSize)
        {
            var pageSizeRatio = TextExtractionUtilities.A4PageSizeRatio(pageSize);

            var shouldJoinCharacters = LineCharacterJoinPredicate(pageSizeRatio);
            var shouldMergeFragments = LineFragmentMergePredicate(pageSizeRatio);

            // Fragments whose characters are all whitespace are dropped only after merging, so
            // whitespace still takes part in joining and merging but never forms a line of its
            // own.
            return MergeFragments(
                    SplitIntoFragments(
                        textCharacters,
                        shouldJoinCharacters),
                    shouldMergeFragments,
                    pageSizeRatio)
                .Where(fragment => fragment.TextCharacters.Any(tc => !tc.IsWhitespace()));
        }

        /// <summary>
        /// Same as the word grouping, but characters are first cut into runs of equal
        /// RotationGroup, so no word spans two rotation groups.
        /// </summary>
        public static IEnumerable<Fragment> GroupAdjacentCharactersIntoWordFragmentsConsideringRotation(
            this IEnumerable<PDFiumDocument.TextCharacter> textCharacters,
            Size pageSize)
        {
            var pageSizeRatio = TextExtractionUtilities.A4PageSizeRatio(pageSize);

            var shouldJoinCharacters = WordCharacterJoinPredicate(pageSizeRatio);
            var shouldMergeFragments = WordFragmentMergePredicate();

            return GroupByRotation(
                textCharacters,
                shouldJoinCharacters,
                shouldMergeFragments,
                pageSizeRatio);
        }

        /// <summary>
        /// Returns the line fragments and a flag; the flag is true only when the page yielded more
        /// than MaximumFragmentThreshold non-whitespace fragments, in which case the cross-rotation
        /// joining step is skipped.
        /// </summary>
        public static (Fragment[] fragments, bool hasTooManyFragments)
            GroupAdjacentCharactersIntoLineFragmentsConsideringRotation(
                this IEnumerable<PDFiumDocument.TextCharacter> textCharacters,
                Size pageSize)
        {
            var pageSizeRatio = TextExtractionUtilities.A4PageSizeRatio(pageSize);

            var shouldJoinCharacters = LineCharacterJoinPredicate(pageSizeRatio);
            var shouldMergeFragments = LineFragmentMergePredicate(pageSizeRatio);

            // Materialised into an array because its length decides the branch below and the
            // joining step takes an array.
            var initialPotentialFragments = GroupByRotation(
                    textCharacters,
                    shouldJoinCharacters,
                    shouldMergeFragments,
                    pageSizeRatio)
                .Where(fragment => fragment.TextCharacters.Any(tc => !tc.IsWhitespace()))
                .ToArray();

            // Example: 1,800 fragments are joined across rotation groups; 2,001 are returned
            // unchanged with the flag set.
            if (initialPotentialFragments.Length <= MaximumFragmentThreshold)
            {
                // Here default is the bool false, meaning the threshold was not exceeded.
                return (JoinAdjacentRotatedFragments(initialPotentialFragments)
                    .ToArray(), default);
            }
            else
            {
                return (initialPotentialFragments, true);
            }
        }

        private static IEnumerable<Fragment> GroupByRotation(
            IEnumerable<PDFiumDocument.TextCharacter> textCharacters,
            CharacterJoinPredicate shouldJoinCharacters,
            FragmentMergePredicate shouldMergeFragments,
            double pageSizeRatio)
        {
            // Captured and updated by the split predicate, so it holds the group of the previously
            // seen character; starting at 0 makes the predicate return true for the first
            // character when its group isn't 0.
            var previousRotationGroup = 0;

            // Each run of consecutive characters sharing a RotationGroup is fragmented and merged
            // separately, so joins and merges never cross a group boundary. Empty runs are skipped
            // before fragmentation, and the results are concatenated in stream order.
            return textCharacters
                .SplitOn(textCharacter =>
                    {
                        var isRotationGroupUpdated = textCharacter.RotationGroup !=
                                                     previousRotationGroup;

                        previousRotationGroup = textCharacter.RotationGroup;

                        return isRotationGroupUpdated;
                    })
                .Where(@group => @group.Count > 0)
                .SelectMany(@group =>
                    MergeFragments(
                        SplitIntoFragments(@group, shouldJoinCharacters),
                        shouldMergeFragments,
                        pageSizeRatio)
                );
        }

        /// <summary>
        /// Streams characters into fragments, emitting each one as soon as it is finished, so
        /// firstCharacterIndex equals the input position of its first character. Two lists work
        /// together: carry collects the newest run, and buffer holds the one before it. Buffer
        /// stays open so a later character or an overlapping carry can still be folded into it. A
        /// character that joins neither starts a new carry, pushing the old carry into buffer and
        /// emitting the old buffer.
        /// </summary>
        private static IEnumerable<Fragment> SplitIntoFragments(
            IEnumerable<PDFiumDocument.TextCharacter> textCharacters,
            CharacterJoinPredicate shouldJoinCharacters)
        {
            // The buffer holds the older unfinished fragment, the carry the most recent one.
            var buffer = new List<PDFiumDocument.TextCharacter>();
            // After each character, carry holds at least that character; buffer is either empty or
            // holds characters that all precede carry's in the stream.
            var carry = new List<PDFiumDocument.TextCharacter>();

            // Use a circular array (should fit for just 2 elements) in order to preserve 
            // the last two characters added to the carry.
            var lastAddedCharacters = new PDFiumDocument.TextCharacter?[2];
            // Slot that the next added character is written to; the most recent one sits at (end +
            // 1) % 2 and the one before it at end. Slots are null until characters have been seen,
            // and the ring is not cleared when carry is swapped out.
            var lastAddedCharactersEnd = 0;

            // iteratedTextCharactersCount counts input characters. bufferedCharactersCount counts
            // characters already emitted and is the first index of the next emitted fragment, so
            // the two must agree at the end.
            var iteratedTextCharactersCount = 0;
            var bufferedCharactersCount = 0;
            PDFiumDocument.TextCharacter currentTextCharacter;

            using (var enumerator = textCharacters.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    currentTextCharacter = enumerator.Current;
                    iteratedTextCharactersCount++;

                    var canJoinToBuffer = false;
                    if (buffer.Count > 0)
                    {
                        // Example: buffer [a, b], carry [c, d], incoming e. The boxes of a–b and
                        // c–d are compared: if they overlap enough, carry becomes [a, b, c, d] and
                        // buffer is emptied; otherwise [a, b] is emitted at index
                        // bufferedCharactersCount. Either way canJoinToBuffer stays false, so e is
                        // then tested only against carry's recent characters.
                        if (carry.Count >= 2)
                        {
                            // We don't want the carry to grow indefinitely, so once it holds two
                            // characters we need to make a decision:
                            // Either the end of the buffer overlaps the carry, in which case both
                            // are joined into the carry, or it doesn't - in which case the buffer
                            // is finished and yielded.
                            if (OverlapsSufficiently(buffer.ViewRange(buffer.Count - 2, 2), carry))
                            {
                                // Adding carry after buffer keeps stream order, and the swap
                                // leaves the merged list in carry and the emptied one in buffer.
                                buffer.AddRange(carry);
                                carry.Clear();

                                Utils.Swap(ref buffer, ref carry);
                            }
                            else
                            {
                                // Buffer precedes carry in the stream, so emitting it now keeps
                                // fragments ordered by firstCharacterIndex.
                                yield return new Fragment(
                                        firstCharacterIndex: bufferedCharactersCount,
                                        textCharacters: buffer,
                                        false);

                                bufferedCharactersCount += buffer.Count;
                                buffer.Clear();
                            }
                        }
                        else
                        {
                            // Tests the tail of buffer: at most two characters, minus those
                            // already in carry. With an empty carry the last two buffer characters
                            // are tried; with one carried character, only the last one.
                            var carriedCharactersCountToConsider = Math.Min(
                                val1: 2 - carry.Count,
                                val2: buffer.Count);
                            for (var i = 0; i < carriedCharactersCountToConsider; i++)
                            {
                                var recentPDFiumCharacter = buffer[buffer.Count - 1 - i];
                                if (shouldJoinCharacters(
                                    recentPDFiumCharacter,
                                    currentTextCharacter))
                                {
                                    canJoinToBuffer = true;
                                    break;
                                }
                            }
                        }
                    }

                    // Ends true when the incoming character is appended to the current carry,
                    // possibly after buffer was folded into it; false means the character starts a
                    // new carry.
                    var canJoinCarry = false;
                    // Joining the buffer alone isn't enough, because the two lists are fused only
                    // if the character also joins a carried character. Otherwise it falls through,
                    // buffer is emitted and the character starts a new carry.
                    if (canJoinToBuffer)
                    {
                        var joinsCarry = false;
                        // Reached only from the branch where carry held fewer than two characters,
                        // so at most one carried character is tested.
                        foreach (var carriedTextCharacter in carry.EnumerateReversed())
                        {
                            if (shouldJoinCharacters(
                                carriedTextCharacter,
                                currentTextCharacter))
                            {
                                joinsCarry = true;
                                break;
                            }
                        }

                        // Fusing buffer and carry into carry means the next character is judged
                        // against one longer run.
                        if (joinsCarry)
                        {
                            buffer.AddRange(carry);
                            carry.Clear();

                            Utils.Swap(ref buffer, ref carry);
                            canJoinCarry = true;
                        }
                    }
                    else
                    {
                        // Check the last (and the one before, if necessary) characters added to the carry,
                        // to see whether they can join to the current PDFium character.
                        var mostRecentPDFiumCharacter =
                            lastAddedCharacters[(lastAddedCharactersEnd +
                                                 2 -
                                                 1) %
                                                2];
                        // Null only until the first character has been added, so the first
                        // character never joins and starts the first carry.
                        if (mostRecentPDFiumCharacter != null)
                        {
                            if (shouldJoinCharacters(
                                mostRecentPDFiumCharacter,
                                currentTextCharacter))
                            {
                                canJoinCarry = true;
                            }
                            else
                            {
                                // The older ring entry is tried only when carry has at least two
                                // characters; with a single carried character, that entry lies in
                                // buffer or in an emitted fragment rather than in carry.
                                var toCheckCount = Math.Min(2, carry.Count);
                                for (var i = 1; i < toCheckCount; i++)
                                {
                                    var index = (lastAddedCharactersEnd + 2 - 1 - i) %
                                        2;

                                    var textCharacter =
                                        lastAddedCharacters[index];

                                    if (textCharacter != null && shouldJoinCharacters(
                                        textCharacter,
                                        currentTextCharacter))
                                    {
                                        canJoinCarry = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // Example: carry [a, b] and incoming c joining neither. Buffer, if any, is
                    // emitted, [a, b] moves to buffer, and c starts a fresh carry.
                    if (!canJoinCarry)
                    {
                        if (buffer.Count > 0)
                        {
                            yield return new Fragment(
                                firstCharacterIndex: bufferedCharactersCount,
                                textCharacters: buffer,
                                false);

                            bufferedCharactersCount += buffer.Count;
                            buffer.Clear();
                        }

                        // Swapping instead of copying reuses the two lists: the old carry becomes
                        // buffer, and the cleared or still empty old buffer becomes the new carry.
                        Utils.Swap(ref buffer, ref carry);
                    }

                    carry.Add(currentTextCharacter);
                    // Recorded in the ring even after a swap, so the next character is first
                    // tested against this one.
                    lastAddedCharacters[lastAddedCharactersEnd] = currentTextCharacter;
                    lastAddedCharactersEnd = (lastAddedCharactersEnd + 1) % 2;
                }
            }

            // After the last character, buffer is flushed before carry, keeping
            // firstCharacterIndex increasing.
            if (buffer.Count > 0)
            {
                yield return new Fragment(
                    firstCharacterIndex: bufferedCharactersCount,
                    textCharacters: buffer,
                    false);

                bufferedCharactersCount += buffer.Count;
            }

            if (carry.Count > 0)
            {
                yield return new Fragment(
                    firstCharacterIndex: bufferedCharactersCount,
                    textCharacters: carry,
                    false);

                bufferedCharactersCount += carry.Count;
            }

            // The emitted counts must add up to the number of input characters; any slip in the
            // buffer and carry bookkeeping surfaces here.
            Assert.That(
                bufferedCharactersCount == iteratedTextCharactersCount,
                "Our tracking of character indices is off somehow - it disagrees with" +
                " the total number of characters we've seen.");
        }

        /// <summary>
        /// Decides whether the last two buffer characters and the whole carry overlap enough to be
        /// fused. The first test compares the bounding boxes of their untransformed rectangles: the
        /// intersection must reach a quarter of the larger box. Example: boxes of area 100 and 60
        /// intersecting on 20 fail, since 20 &lt; 25. Rotated text may get a second test in a
        /// common rotated frame.
        /// </summary>
        private static bool OverlapsSufficiently(
            IReadOnlyList<PDFiumDocument.TextCharacter> bufferViewRange,
            IReadOnlyList<PDFiumDocument.TextCharacter> carry)
        {
            var bufferRectangle = Rectangle.BoundingRectangle(
                bufferViewRange.Select(c => c.UntransformedRectangle));

            var carryRectangle = Rectangle.BoundingRectangle(
                carry.Select(c => c.UntransformedRectangle));

            var intersectionArea =
                bufferRectangle.IntersectionArea(carryRectangle);
            if (intersectionArea <
                0.25 *
                Math.Max(
                    bufferRectangle.Area,
                    carryRectangle.Area))
            {
                return false;
            }

            // Only the last buffer character's and the first carry character's transforms are
            // inspected for off-diagonal terms; zero M12 and M21 on both mean the first test
            // stands.
            var bufferLastTransform =
                bufferViewRange[bufferViewRange.Count - 1].Transform;

            var carryFirstTransform = carry[0].Transform;

            // Neither side is rotated or sheared, so the overlap of the
            // untransformed rectangles is all that matters.
            if (
                bufferLastTransform.M12 == 0 && carryFirstTransform.M12 == 0 &&
                bufferLastTransform.M21 == 0 && carryFirstTransform.M21 == 0)
            {
                return true;
            }

            // Rotations are compared in radians; the buffer side uses its last character, and the
            // carry side uses its last character as well.
            var bufferRotation = bufferViewRange[bufferViewRange.Count - 1]
                .Transform.Rotation;

            var carryRotation =
                carry[carry.Count - 1].Transform.Rotation;

            // If both sides are only slightly rotated, the overlap of the
            // untransformed rectangles is good enough.
            const double threshold = Math.PI / 32;
            // π/32 is 5.625 degrees; when both sides are below it, the untransformed overlap has
            // already decided the result.
            if (Math.Abs(bufferRotation) < threshold &&
                Math.Abs(carryRotation) < threshold)
            {
                return true;
            }

            // Rotations more than π/16 (11.25 degrees) apart never count as overlapping, whatever
            // the boxes.
            if (Math.Abs(bufferRotation - carryRotation) >
                2 * threshold)
            {
                return false;
            }

            // Rectangles are mapped through each character's own transform and then back by the
            // buffer's rotation, so both sides are measured in a frame aligned with the buffer
            // text.
            var bufferBackTransform =
                AffineTransform.RotationBy(-bufferRotation);

            // The cache starts consistent: with the identity as previous transform, the combined
            // transform is just bufferBackTransform.
            var previousTransform = AffineTransform.Identity;
            var combinedTransform = bufferBackTransform;

            // Recomputes the product only when a character's Transform differs from the previous
            // one, which saves work on runs sharing a transform; the captured variables carry that
            // state across both Select calls.
            Rectangle NormalizedRectangle(PDFiumDocument.TextCharacter textCharacter)
            {
                if (textCharacter.Transform != previousTransform)
                {
                    previousTransform = textCharacter.Transform;
                    combinedTransform = bufferBackTransform * previousTransform;
                }

                return combinedTransform * textCharacter.UntransformedRectangle;
            }

            var normalizedBufferRectangle = Rectangle.BoundingRectangle(
                bufferViewRange.Select(NormalizedRectangle));

            var normalizedCarryRectangle = Rectangle.BoundingRectangle(
                carry.Select(NormalizedRectangle));

            // Applies the same quarter-of-the-larger-area rule as the first test, this time to the
            // normalised boxes.
            return normalizedBufferRectangle.IntersectionArea(normalizedCarryRectangle) >=
                   0.25 *
                   Math.Max(
                       normalizedBufferRectangle.Area,
                       normalizedCarryRectangle.Area);
        }

        /// <remarks>This uses the <see cref="MergedFragment"/></remarks>
        private static IEnumerable<Fragment> MergeFragments(
            IEnumerable<Fragment> fragments,
            FragmentMergePredicate shouldMergeFragments,
            double pageSizeRatio)
        {
            // Merges each incoming fragment into the most recent unfinished ones while the
            // predicate agrees. Recent fragments live in a 32-slot ring: previousFragmentsEnd is
            // the next write slot, and previousFragmentsCount live entries sit contiguously just
            // before it, oldest first. Apart from being merged away, a fragment leaves the ring,
            // and is yielded, only when its slot is needed or at the end. So output lags input by
            // up to 32 fragments, and only those can still absorb later ones.
            var maxPreviousFragmentsCount = 32;
            var previousFragments =
                new MergedFragment?[maxPreviousFragmentsCount];
            var previousFragmentsEnd = 0;
            var previousFragmentsCount = 0;

            using (var enumerator = fragments.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    var currentFragment = enumerator.Current;

                    var mergedTimes = 0;

                    Fragment fragmentToConsider = currentFragment;
                    // Walks backwards from the newest entry, each success folding that entry into
                    // the growing merged fragment. Example: ring [A, B, C] and incoming D. If C
                    // accepts D, C+D is formed; if B then refuses C+D, the walk stops and the ring
                    // becomes [A, B, C+D].
                    for (var i = 0; i < previousFragmentsCount; i++)
                    {
                        var index = (previousFragmentsEnd - 1 - i +
                                          maxPreviousFragmentsCount) %
                            maxPreviousFragmentsCount;
                        var shouldMergeFragmentToConsider =
                            shouldMergeFragments(previousFragments[index]!, fragmentToConsider);

                        // Stopping at the first refusal means an older fragment can absorb the
                        // incoming one only if every newer fragment did too, which keeps the ring
                        // contiguous and ordered.
                        if (!shouldMergeFragmentToConsider)
                        {
                            break;
                        }

                        fragmentToConsider = previousFragments[index]!
                            .MergeWith(fragmentToConsider);

                        // Cleared because the merged result is stored once, in the oldest slot it
                        // absorbed.
                        previousFragments[index] = null;
                        mergedTimes++;
                    }

                    if (mergedTimes <= 0)
                    {
                        // By the ring invariant, an occupied write slot means all 32 slots are
                        // live, so the oldest fragment is yielded and overwritten; otherwise the
                        // slot is free and the count grows.
                        if (previousFragments[previousFragmentsEnd] != null)
                        {
                            yield return previousFragments[previousFragmentsEnd]!
                                .ToFragment();
                        }
                        else
                        {
                            previousFragmentsCount++;
                        }

                        // Stored wrapped so it can take part in MergeWith and so
                        // GuessFragmentFontSize can read its GuessedFontSize.
                        previousFragments[previousFragmentsEnd] = MergedFragment.Create(
                            currentFragment,
                            pageSizeRatio);

                        previousFragmentsEnd = (previousFragmentsEnd + 1) %
                            maxPreviousFragmentsCount;
                    }
                    else
                    {
                        Assert.That(
                            fragmentToConsider is MergedFragment,
                            "currentFragment is MergedFragment");

                        // Example: end 5 and two merges. Entries at slots 4 and 3 were absorbed,
                        // the result goes to slot 3 and end becomes 4. The count drops by one,
                        // since two entries were removed and one added; indices wrap modulo 32.
                        var index = (previousFragmentsEnd - mergedTimes +
                                          maxPreviousFragmentsCount) %
                            maxPreviousFragmentsCount;

                        previousFragments[index] =
                            (MergedFragment) fragmentToConsider;

                        previousFragmentsEnd = (index + 1) %
                            maxPreviousFragmentsCount;
                        previousFragmentsCount =
                            previousFragmentsCount + 1 - mergedTimes;
                    }

                    // Checks the ring invariant: exactly count non-null slots, all inside the
                    // window ending at previousFragmentsEnd.
                    Assert.That(
                        previousFragmentsCount == previousFragments.WhereNotNull().Count() &&
                        previousFragments
                            .ViewCyclicRange(previousFragmentsEnd -
                                                  previousFragmentsCount,
                                previousFragmentsCount)
                            .All(x => x != null),
                        "previousFragmentsCount == previousFragments.WhereNotNull().Count() && previousFragments\r\n                           .ViewCyclicRange(previousFragmentsEnd -\r\n                                            previousFragmentsCount,\r\n                                            previousFragmentsCount)\r\n                           .All(x => x != null)");
                    // Checks that fragments in the window are in stream order and share no
                    // characters: each ends before the next begins.
                    Assert.That(
                        previousFragments
                            .ViewCyclicRange(previousFragmentsEnd - previousFragmentsCount,
                                previousFragmentsCount)
                            .SelectWithPrevious((previous, next) =>
                                previous!.FirstCharacterIndex + previous.TextCharacters.Count <=
                                next!.FirstCharacterIndex).All(),
                        "previousFragments\r\n                       .ViewCyclicRange(previousFragmentsEnd - previousFragmentsCount, previousFragmentsCount)\r\n                       .SelectWithPrevious((previous, next) =>\r\n                                               previous!.FirstCharacterIndex + previous.TextCharacters.Count <=\r\n                                               next!.FirstCharacterIndex).All()");
                }
            }

            // Flushes the remaining entries from oldest to newest after the input is exhausted.
            for (var i = 0; i < previousFragmentsCount; i++)
            {
                var previousFragment = previousFragments[
                    (previousFragmentsEnd - previousFragmentsCount + i +
                          maxPreviousFragmentsCount) %
                    maxPreviousFragmentsCount];
                Assert.That(
                    previousFragment != null,
                    "previousFragment != null");
                yield return previousFragment!.ToFragment();
            }
        }

        /// <summary>
        /// Concatenates neighbouring line fragments whose boundary characters sit in close rotation
        /// groups and touch. Each fragment is compared only with the one right before it, and a
        /// chain of joins accumulates into one fragment. That fragment keeps the first
        /// FirstCharacterIndex and is built with true as its third argument. Every fragment is
        /// expected to have at least one character.
        /// </summary>
        private static IEnumerable<Fragment> JoinAdjacentRotatedFragments(
            Fragment[] initialProposals)
        {
            // An empty input yields nothing; without this check, First below would throw.
            if (!initialProposals.Any())
            {
                yield break;
            }

            var currentFragment = initialProposals.First();
            // Tracks the last character of the fragment just visited; after a join it is also the
            // last character of the concatenation, so the chain can keep growing.
            var lastTextCharacter =
                currentFragment.TextCharacters[currentFragment.TextCharacters.Count - 1];

            foreach (var nextFragment in initialProposals.Skip(1))
            {
                var firstTextCharacter = nextFragment.TextCharacters[0];

                // Pairs where both boundary characters fall in groups 0, 8, -8 or 16 are never
                // concatenated here; at least one side must be outside that set.
                var areBothAxisAligned =
                    lastTextCharacter.RotationGroup.IsAnyOf(0, 8, -8, 16) &&
                    firstTextCharacter.RotationGroup.IsAnyOf(0, 8, -8, 16);

                // Example: groups 3 and 4 with equal FontSettings and intersecting rectangles
                // join, while groups 3 and 5 do not, and neither do 0 and 8. This test uses
                // Rectangle rather than the UntransformedRectangle used elsewhere.
                var canConcatenate =
                    !areBothAxisAligned &&
                    Math.Abs(lastTextCharacter.RotationGroup - firstTextCharacter.RotationGroup) <= 1 &&
                    lastTextCharacter.FontSettings == firstTextCharacter.FontSettings &&
                    lastTextCharacter.Rectangle.Intersects(firstTextCharacter.Rectangle);

                if (canConcatenate)
                {
                    currentFragment = new Fragment(
                        currentFragment.FirstCharacterIndex,
                        currentFragment.TextCharacters.Concat(nextFragment.TextCharacters),
                        true);
                }
                else
                {
                    // The finished chain is emitted, and the next fragment starts a new one.
                    yield return currentFragment;

                    currentFragment = nextFragment;
                }

                lastTextCharacter =
                    nextFragment.TextCharacters[nextFragment.TextCharacters.Count - 1];
            }

            // The loop emits only when a chain breaks, so the last chain is emitted here.
            yield return currentFragment;
        }

        #region Fragment types

        private sealed partial class MergedFragment :
            Fragment
        {
            /// <summary>
            /// Wraps a plain fragment for the merge ring, passing the page ratio on to the
            /// constructor.
            /// </summary>
            public static MergedFragment Create(
                Fragment fragment,
                double pageSizeRatio)
            {
                return new Fragmentation.MergedFragment(fragment, pageSizeRatio);
            }

            /// <summary>
            /// Returns a new MergedFragment built from this one followed by the given fragment.
            /// </summary>
            public MergedFragment MergeWith(
                Fragment fragment)
            {
                return new Fragmentation.MergedFragment(this, fragment);
            }

            /// <summary>
            /// Hands back originalFragment when one is held; otherwise builds a plain Fragment from
            /// this fragment's index and characters, with false as the third argument.
            /// </summary>
            public Fragment ToFragment()
            {
                return originalFragment ?? new Fragment(
                    firstCharacterIndex: FirstCharacterIndex,
                    textCharacters: TextCharacters,
                    false);
            }

            /// <summary>
            /// May be null, in which case ToFragment builds a new Fragment instead.
            /// </summary>
            private readonly Fragment? originalFragment;
            private readonly double pageSizeRatio;
            /// <summary>
            /// Read by GuessFragmentFontSize instead of recomputing a guess from the characters.
            /// </summary>
            public readonly double GuessedFontSize;
        }

        #endregion

        /// <summary>
        /// Decides whether secondFragment, the incoming or already merged one, should be folded
        /// into firstFragment, an earlier entry of the merge ring.
        /// </summary>
        private delegate bool FragmentMergePredicate(Fragment firstFragment,
            Fragment secondFragment);

        /// <summary>
        /// Word merge rule: the untransformed rectangles must intersect on more than a third of the
        /// smaller area. Example: areas 30 and 90 intersecting on 10 merge, since 10 &gt; 9.9;
        /// intersecting on 9 they don't.
        /// </summary>
        internal static bool AreSignificantlyOverlapping(Fragment firstFragment, Fragment secondFragment)
        {
            var firstRect = firstFragment.UntransformedRectangle;
            var secondRect = secondFragment.UntransformedRectangle;
            var intersectionArea =
                firstRect.IntersectionArea(secondRect);
            if (intersectionArea >
                0.33 * Math.Min(firstRect.Area, secondRect.Area))
            {
                return true;
            }

            return false;
        }

        #region Fragmentation implementations

        /// <summary>
        /// Word join rule, stated in guessed common font sizes: first a small horizontal gap, then
        /// a small vertical distance, then alignment of baseline, top or bottom.
        /// </summary>
        private static Fragmentation.CharacterJoinPredicate WordCharacterJoinPredicate(
            double pageSizeRatio)
        {
            return (firstTextCharacter, secondTextCharacter) =>
            {
                var fontSize = GuessCommonFontSize(firstTextCharacter, secondTextCharacter, pageSizeRatio);
                var relativeHorizontalGap =
                    HorizontalGap(firstTextCharacter, secondTextCharacter, pageSizeRatio) / fontSize;

                // Characters sharing the same Inner transform object may be up to a quarter font
                // size apart; otherwise only 0.15. Example: font size 10 and gap 2 give 0.2, which
                // joins only in the first case.
                if (ReferenceEquals(firstTextCharacter.Transform.Inner, secondTextCharacter.Transform.Inner))
                {
                    if (relativeHorizontalGap > 0.25)
                    {
                        return false;
                    }
                }
                else if (relativeHorizontalGap > 0.15)
                {
                    return false;
                }

                // Scaled by the page ratio so it is comparable with the scaled font size.
                var relativeVerticalDistance =
                    firstTextCharacter.UntransformedRectangle.VerticalDistanceTo(
                        secondTextCharacter.UntransformedRectangle) *
                    pageSizeRatio / fontSize;
                if (relativeVerticalDistance > 0.15)
                {
                    return false;
                }

                // Below 0.03 font sizes the characters count as on one line without further
                // checks.
                if (relativeVerticalDistance < 0.03)
                {
                    return true;
                }

                // Between 0.03 and 0.15, at least one of baseline (origin Y), top or bottom must
                // differ by no more than one font size.
                return Math.Abs(firstTextCharacter.UntransformedOrigin.Y - secondTextCharacter.UntransformedOrigin.Y) *
                       pageSizeRatio <= fontSize ||
                       Math.Abs(firstTextCharacter.UntransformedRectangle.Top - secondTextCharacter.UntransformedRectangle.Top) *
                       pageSizeRatio <= fontSize ||
                       Math.Abs(firstTextCharacter.UntransformedRectangle.Bottom - secondTextCharacter.UntransformedRectangle.Bottom) *
                       pageSizeRatio <= fontSize;
            };
        }

        /// <summary>
        /// Line join rule: like the word rule, but it allows far larger horizontal gaps, and
        /// vertical offsets up to 0.4 font sizes for characters of clearly different heights.
        /// </summary>
        private static Fragmentation.CharacterJoinPredicate LineCharacterJoinPredicate(
            double pageSizeRatio)
        {
            return (firstTextCharacter, secondTextCharacter) =>
            {
                var fontSize = GuessCommonFontSize(firstTextCharacter, secondTextCharacter, pageSizeRatio);
                var relativeHorizontalGap =
                    HorizontalGap(firstTextCharacter, secondTextCharacter, pageSizeRatio) / fontSize;

                // Allowed gap in font sizes: 1.5 with a shared Inner transform and equal
                // FontSettings, 1.2 with a shared transform but different settings, 1.25 with
                // equal settings only, and 1.05 otherwise.
                if (ReferenceEquals(firstTextCharacter.Transform.Inner, secondTextCharacter.Transform.Inner))
                {
                    if (firstTextCharacter.FontSettings == secondTextCharacter.FontSettings)
                    {
                        if (relativeHorizontalGap > 1.5)
                        {
                            return false;
                        }
                    }
                    else if (relativeHorizontalGap > 1.2)
                    {
                        return false;
                    }
                }
                else if (firstTextCharacter.FontSettings == secondTextCharacter.FontSettings)
                {
                    if (relativeHorizontalGap > 1.25)
                    {
                        return false;
                    }
                }
                else if (relativeHorizontalGap > 1.05)
                {
                    return false;
                }

                var relativeVerticalDistance =
                    firstTextCharacter.UntransformedRectangle.VerticalDistanceTo(
                        secondTextCharacter.UntransformedRectangle) *
                    pageSizeRatio / fontSize;
                if (relativeVerticalDistance > 0.4)
                {
                    return false;
                }

                // Offsets between 0.1 and 0.4 font sizes are accepted only when the shorter
                // character is under 60% of the taller one's height and both fonts are below size
                // 30. Example: heights 10 and 5 pass the height test; 10 and 7 don't.
                if (relativeVerticalDistance > 0.1)
                {
                    var firstHeight = firstTextCharacter.UntransformedRectangle.Height;
                    var secondHeight = secondTextCharacter.UntransformedRectangle.Height;
                    if (!(Math.Min(firstHeight, secondHeight) < 0.6 * Math.Max(firstHeight, secondHeight)))
                    {
                        return false;
                    }

                    if (Math.Max(firstTextCharacter.FontSettings.FontSize, secondTextCharacter.FontSettings.FontSize) >= 30)
                    {
                        return false;
                    }
                }

                // Offsets below 0.03 are accepted at once; the rest must still align baseline, top
                // or bottom within one font size.
                if (relativeVerticalDistance < 0.03)
                {
                    return true;
                }

                return Math.Abs(firstTextCharacter.UntransformedOrigin.Y - secondTextCharacter.UntransformedOrigin.Y) *
                       pageSizeRatio <= fontSize ||
                       Math.Abs(firstTextCharacter.UntransformedRectangle.Top - secondTextCharacter.UntransformedRectangle.Top) *
                       pageSizeRatio <= fontSize ||
                       Math.Abs(firstTextCharacter.UntransformedRectangle.Bottom - secondTextCharacter.UntransformedRectangle.Bottom) *
                       pageSizeRatio <= fontSize;
            };
        }

        /// <summary>
        /// Word fragments merge only by area overlap, so no page ratio is needed.
        /// </summary>
        private static Fragmentation.FragmentMergePredicate WordFragmentMergePredicate()
        {
            return new Fragmentation.FragmentMergePredicate(
                AreSignificantlyOverlapping);
        }

        /// <summary>
        /// Line merge rule, tried in order. Heavy overlap merges. A nested pair of clearly
        /// different font sizes touching horizontally merges. Too large a horizontal gap refuses.
        /// Finally, the vertical bands, shrunk by a margin, must nearly touch.
        /// </summary>
        private static Fragmentation.FragmentMergePredicate LineFragmentMergePredicate(
            double pageSizeRatio)
        {
            return (firstFragment, secondFragment) =>
            {
                var firstRect = firstFragment.UntransformedRectangle;
                var secondRect = secondFragment.UntransformedRectangle;
                // More than a quarter of the smaller area in common merges at once.
                if (firstRect.IntersectionArea(secondRect) >
                    0.25 * Math.Min(firstRect.Area, secondRect.Area))
                {
                    return true;
                }

                var firstFontSize = GuessFragmentFontSize(firstFragment, pageSizeRatio);
                var secondFontSize = GuessFragmentFontSize(secondFragment, pageSizeRatio);
                // Blend weighted towards the larger size. Example: sizes 10 and 14 give 7 + 2.5 +
                // 3.5 = 13.
                var commonFontSize = 0.5 * Math.Max(firstFontSize, secondFontSize) +
                                     0.25 * firstFontSize +
                                     0.25 * secondFontSize;

                // When first starts right of second's left edge, the gap is how far first's left
                // lies past the point 30% into second; otherwise it is the plain horizontal
                // distance. Either value is scaled and divided by the common size.
                var relativeHorizontalGap = (firstRect.Left > secondRect.Left
                                                ? Math.Max(firstRect.Left - 0.7 * secondRect.Left - 0.3 * secondRect.Right, 0.0)
                                                : firstRect.HorizontalDistanceTo(secondRect)) *
                                            pageSizeRatio / commonFontSize;

                var firstWidth = firstRect.Width * pageSizeRatio;
                var firstHeight = firstRect.Height * pageSizeRatio;
                var firstLeft = firstRect.Left * pageSizeRatio;
                var firstRight = firstRect.Right * pageSizeRatio;
                var firstTop = firstRect.Top * pageSizeRatio;
                var firstBottom = firstRect.Bottom * pageSizeRatio;
                var secondWidth = secondRect.Width * pageSizeRatio;
                var secondHeight = secondRect.Height * pageSizeRatio;
                var secondLeft = secondRect.Left * pageSizeRatio;
                var secondRight = secondRect.Right * pageSizeRatio;
                var secondTop = secondRect.Top * pageSizeRatio;
                var secondBottom = secondRect.Bottom * pageSizeRatio;

                // Case for a short fragment stacked with a much wider one with no horizontal gap:
                // the narrower is under 10 common font sizes wide, and the wider exceeds 1.75
                // times its width.
                if (relativeHorizontalGap == 0 &&
                    Math.Min(firstWidth, secondWidth) < 10 * commonFontSize &&
                    Math.Max(firstWidth, secondWidth) > 1.75 * Math.Min(firstWidth, secondWidth))
                {
                    // Accepts if either size is over 1.55 times the other. It also accepts if one
                    // is over 1.15 times the other and extends beyond it on both sides by more
                    // than a quarter of the other's size, capped at 8.
                    if (firstFontSize > 1.55 * secondFontSize ||
                        secondFontSize > 1.55 * firstFontSize ||
                        firstFontSize > 1.15 * secondFontSize &&
                        firstLeft < secondLeft - Math.Min(0.25 * secondFontSize, 8.0) &&
                        firstRight > secondRight + Math.Min(0.25 * secondFontSize, 8.0) ||
                        secondFontSize > 1.15 * firstFontSize &&
                        secondLeft < firstLeft - Math.Min(0.25 * firstFontSize, 8.0) &&
                        secondRight > firstRight + Math.Min(0.25 * firstFontSize, 8.0))
                    {
                        // Even then, the two must be within a quarter common font size of each
                        // other vertically.
                        if (firstRect.VerticalDistanceTo(secondRect) < 0.25 * commonFontSize)
                        {
                            return true;
                        }
                    }
                }

                // Maps the size difference relative to the common size onto 0–1: up to 0.05 counts
                // as 0, and 0.45 or more as 1. Example: sizes 10 and 14 give 4 / 13 ≈ 0.31, mapped
                // to ≈ 0.65, so the allowed gap is about 1.68 instead of 2.
                var relativeFontSizeDifference =
                    ((Math.Abs(firstFontSize - secondFontSize) / commonFontSize).ClipBetween(0.05, 0.45) - 0.05) /
                    0.4;
                if (relativeHorizontalGap > 2 - 0.5 * relativeFontSizeDifference)
                {
                    return false;
                }

                // Each band is shrunk on both sides by a tenth of the guessed size plus a tenth of
                // any height beyond it, but by no more than a sixth of the height or 6. Example:
                // height 12 and size 10 give min(0.2 + 1.0, min(2, 6)) = 1.2.
                var firstShrinkage = Math.Min(
                    Math.Max(0.0, firstHeight - firstFontSize) * 0.2 / 2 + 0.1 * firstFontSize,
                    Math.Min(firstHeight / 3 / 2, 6.0));
                var secondShrinkage = Math.Min(
                    Math.Max(0.0, secondHeight - secondFontSize) * 0.2 / 2 + 0.1 * secondFontSize,
                    Math.Min(secondHeight / 3 / 2, 6.0));

                var firstShrunkenTop = firstTop + firstShrinkage;
                var firstShrunkenBottom = firstBottom - firstShrinkage;
                // The sixth-of-height cap leaves each band at least two thirds of its height,
                // which keeps these assertions true whenever Bottom minus Top equals Height.
                Assert.That(
                    firstShrunkenBottom >= firstShrunkenTop,
                    "firstShrunkenBottom >= firstShrunkenTop");

                var secondShrunkenTop = secondTop + secondShrinkage;
                var secondShrunkenBottom = secondBottom - secondShrinkage;
                Assert.That(
                    secondShrunkenBottom >= secondShrunkenTop,
                    "secondShrunkenBottom >= secondShrunkenTop");

                // Gap between the shrunk bands, measured from the band whose top is smaller;
                // overlapping bands give 0.
                var verticalGap = firstShrunkenTop <= secondShrunkenTop
                    ? Math.Max(secondShrunkenTop - firstShrunkenBottom, 0.0)
                    : Math.Max(firstShrunkenTop - secondShrunkenBottom, 0.0);

                // The allowed vertical gap is 0.1 common font sizes for horizontally touching
                // fragments, tightening linearly to 0.05 as the horizontal gap reaches 0.05.
                if (verticalGap / commonFontSize > 0.1 - relativeHorizontalGap.ClipBetween(0.0, 0.05))
                {
                    return false;
                }

                return true;
            };
        }

        #endregion

        /// <summary>
        /// Guesses a character's font size from its VerticalScaleFontSize and its scaled box. The
        /// declared size is clamped between 0.4 times the height and the larger of three times the
        /// height and the width, then blended with the height, leaning to the larger. Example: size
        /// 12, height 8 and width 6 keep 12, giving 0.5 × 12 + 0.25 × 20 = 11.
        /// </summary>
        private static double GuessFontSize(
            PDFiumDocument.TextCharacter textCharacter,
            double pageRatio)
        {
            var fontSize = textCharacter.FontSettings.VerticalScaleFontSize;
            var height = textCharacter.UntransformedRectangle.Height *
                         pageRatio;
            var width = textCharacter.UntransformedRectangle.Width *
                        pageRatio;

            var minimalGuessedFontSize =
                Math.Max(
                    0.4 * height,
                    Math.Min(fontSize, Math.Max(3.0 * height, width)));

            return 0.5 * Math.Max(minimalGuessedFontSize, height) +
                   0.25 * (minimalGuessedFontSize + height);
        }

        /// <summary>
        /// Same larger-leaning blend, applied to both characters' guesses. Example: 10 and 14 give
        /// 7 + 6 = 13.
        /// </summary>
        private static double GuessCommonFontSize(PDFiumDocument.TextCharacter firstTextCharacter,
            PDFiumDocument.TextCharacter secondTextCharacter,
            double pageSizeRatio)
        {
            var aFontSize = GuessFontSize(firstTextCharacter, pageSizeRatio);
            var bFontSize = GuessFontSize(secondTextCharacter, pageSizeRatio);

            return 0.5 * Math.Max(aFontSize, bFontSize) +
                   0.25 * (aFontSize + bFontSize);
        }

        /// <summary>
        /// Merged fragments reuse their stored guess. Plain fragments average the square roots of
        /// their characters' guesses, mix in a quarter of the square root of the scaled fragment
        /// height, and square the result. Example: character guesses of 16 and height 4 give (0.75
        /// × 4 + 0.25 × 2)² = 12.25. Average throws on a fragment with no characters.
        /// </summary>
        private static double GuessFragmentFontSize(Fragment fragment, double ratio)
        {
            if (fragment is MergedFragment mergedFragment)
            {
                return mergedFragment.GuessedFontSize;
            }
            else
            {
                var averageFontSize = fragment.TextCharacters.Average(
                    textCharacter => Math.Sqrt(
                        GuessFontSize(textCharacter, ratio)));

                var pseudoLetterSideLength = Math.Sqrt(
                    fragment.UntransformedRectangle.Height * ratio);
                return (0.75 * averageFontSize + 0.25 * pseudoLetterSideLength)
                    .Square();
            }
        }

        /// <summary>
        /// Weights the two fragments' font-size guesses by their character counts in square-root
        /// space, each lowered by a quarter of the square root of its height. It then adds a
        /// quarter of the larger square-root height and squares the sum. Heights are used without
        /// the page ratio here. With both counts zero, the weight is 0/0, which is NaN.
        /// </summary>
        private static double GuessMediumFontSize(Fragment firstFragment, Fragment secondFragment, double pageSizeRatio)
        {
            var aFontSize = GuessFragmentFontSize(firstFragment, pageSizeRatio);
            var bFontSize = GuessFragmentFontSize(secondFragment, pageSizeRatio);

            var aSqrtHeight = Math.Sqrt(firstFragment.UntransformedRectangle.Height);
            var bSqrtHeight = Math.Sqrt(secondFragment.UntransformedRectangle.Height);

            var aCharactersCount = firstFragment.TextCharacters.Count;
            var bCharactersCount = secondFragment.TextCharacters.Count;

            var charactersWeight = (double) aCharactersCount /
                                       (aCharactersCount + bCharactersCount);
            var otherCharactersWeight = 1.0 - charactersWeight;

            var guessedMediumFontSize =
                charactersWeight * (Math.Sqrt(aFontSize) - 0.25 * aSqrtHeight) +
                otherCharactersWeight * (Math.Sqrt(bFontSize) - 0.25 * bSqrtHeight) +
                0.25 * Math.Max(aSqrtHeight, bSqrtHeight);

            return guessedMediumFontSize * guessedMediumFontSize;
        }

        /// <summary>
        /// Blends the plain gap between the rectangles with the gap from first's right edge to
        /// where second begins. That start is second's origin X or the point a quarter into its
        /// box, whichever is further left, and the gap is never below 0. Example: distances 2 and 4
        /// give 0.5 × 4 + 0.25 × 6 = 3.5.
        /// </summary>
        private static double HorizontalGap(PDFiumDocument.TextCharacter firstTextCharacter,
            PDFiumDocument.TextCharacter secondTextCharacter,
            double pageSizeRatio)
        {
            var aRect = firstTextCharacter.UntransformedRectangle;
            var bRect = secondTextCharacter.UntransformedRectangle;

            var horizontalDistance = aRect.HorizontalDistanceTo(bRect) * pageSizeRatio;
            var originDistance = Math.Max(0, Math.Min(secondTextCharacter.UntransformedOrigin.X,
                                       0.75 * bRect.Left + 0.25 * bRect.Right) -
                                   aRect.Right) * pageSizeRatio;

            return 0.5 * Math.Max(horizontalDistance, originDistance) +
                   0.25 * (horizontalDistance + originDistance);
        }
    }
}
