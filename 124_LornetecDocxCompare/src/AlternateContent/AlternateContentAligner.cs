/*
 * Pre-aligns drawing content between two versions of a document body before the main comparison.
 * Alternate-content blocks on each side are grouped by the type of the first drawing in their
 * choice. Text boxes are then paired by their lowercased paragraph text, and images by hashes of
 * the images their pictures reference. Text-box content inside legacy picture elements that sit
 * outside any alternate-content block is also paired by text. Each accepted pair is added to the
 * shared state's pre-aligned elements under a fresh special character from the codec for its kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.BipartiteMatching.Algorithms;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Compare.Codecs;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using Lornetec.Docx.Schema.XNames;

namespace Lornetec.Docx.Compare.AlternateContent;

internal class AlternateContentAligner
{
    /// <summary>
    /// Each kind of alignment runs only when its config switch is on and both sides have at least
    /// one candidate of that kind.
    /// </summary>
    internal static void AlignAlternateContent(IReadOnlyDocxPart leftPart, IReadOnlyDocxPart rightPart,
        ComparisonState state)
    {
        // Both parts are expected to have a root with a body, and the result is asserted non-null.
        var leftBody = leftPart.XRoot?.Element(W.body).AssertNotNull()!;
        var rightBody = rightPart.XRoot?.Element(W.body).AssertNotNull()!;

        var leftAlternateContents = leftBody.Descendants(MC.AlternateContent);
        var rightAlternateContents = rightBody.Descendants(MC.AlternateContent);

        // Each group is keyed by its content type, so a type missing on one side gives null from
        // GetValueOrDefault below and skips that alignment.
        var leftAlternateContentsByDrawingType = leftAlternateContents
            .GroupBy(GetContentType)
            .ToDictionary(kv => kv.Key);

        var rightAlternateContentsByDrawingType = rightAlternateContents
            .GroupBy(GetContentType)
            .ToDictionary(kv => kv.Key);

        if (state.Config.CompareTextBoxes)
        {
            var leftTextboxes = leftAlternateContentsByDrawingType.GetValueOrDefault(DrawingContentType.TextBox);
            var rightTextboxes = rightAlternateContentsByDrawingType.GetValueOrDefault(DrawingContentType.TextBox);
            if (leftTextboxes != null && rightTextboxes != null)
            {
                AlignTextBoxes(leftTextboxes.ToList(), rightTextboxes.ToList(), state);
            }
        }

        if (state.Config.CompareImages)
        {
            var leftImages = leftAlternateContentsByDrawingType.GetValueOrDefault(DrawingContentType.Image);
            var rightImages = rightAlternateContentsByDrawingType.GetValueOrDefault(DrawingContentType.Image);
            if (leftImages != null && rightImages != null)
            {
                AlignImages(leftPart, rightPart, leftImages.ToList(), rightImages.ToList(), state);
            }
        }

        // Legacy pictures already nested in alternate-content blocks are excluded so they are not
        // aligned a second time, and only their text-box contents are compared.
        if (state.Config.CompareTextBoxes || state.Config.CompareImages)
        {
            var leftNonAlternateContentsPictures =
                leftBody.Descendants(W.pict)
                    .Except(leftAlternateContents.SelectMany(ac => ac.Descendants(W.pict)))
                    .SelectMany(p => p.Descendants(W.txbxContent));
            var rightNonAlternateContentsPictures =
                rightBody.Descendants(W.pict)
                    .Except(rightAlternateContents.SelectMany(ac => ac.Descendants(W.pict)))
                    .SelectMany(p => p.Descendants(W.txbxContent));
            foreach (var match in AlignElements(leftNonAlternateContentsPictures, rightNonAlternateContentsPictures))
            {
                // Legacy picture pairs draw their special character from PictCodec, which keeps
                // them distinct from alternate-content pairs.
                var specialCharacter = state.SpecialCharacterManager.GetNextSpecialCharacter<PictCodec>();
                state.PreAlignedElements.Add(specialCharacter, match.Left, match.Right);
            }
        }
    }

    private static void AlignTextBoxes(IList<IReadOnlyXElement> leftTextboxes,
        IList<IReadOnlyXElement> rightTextboxes, ComparisonState state)
    {
        // Text boxes are bucketed by how many text-box contents they hold, and only buckets with
        // the same count on both sides are aligned. A block holding two contents can therefore
        // pair only with another block holding two.
        var leftTextboxesByHeight = leftTextboxes
            .GroupBy(element => element.Descendants(W.txbxContent).Count())
            .ToDictionary(g => g.Key);

        var rightTextboxesByHeight = rightTextboxes
            .GroupBy(g => g.Descendants(W.txbxContent).Count())
            .ToDictionary(g => g.Key);

        // align textboxes with the same number of text box contents
        foreach (var match in Enumerable.Intersect(leftTextboxesByHeight.Keys, rightTextboxesByHeight.Keys)
                     .SelectMany(k => AlignElements(leftTextboxesByHeight[k], rightTextboxesByHeight[k])))
        {
            var specialCharacter = state.SpecialCharacterManager.GetNextSpecialCharacter<AlternateContentCodec>();
            state.PreAlignedElements.Add(specialCharacter, match.Left, match.Right);
        }
    }

    /// <summary>
    /// Carries an element together with its image hash, so the aligner can key on the hash while
    /// matches still return the original element.
    /// </summary>
    private record HashedElt(IReadOnlyXElement Elt, string? Hash) : IEquatable<HashedElt>;

    /// <summary>
    /// Text-based pairing shared by text boxes and legacy pictures.
    /// </summary>
    private static IEnumerable<BlockElementAligner.Match<IReadOnlyXElement>> AlignElements(
        IEnumerable<IReadOnlyXElement> leftElements, IEnumerable<IReadOnlyXElement> rightElements)
    {
        return BlockElementAligner.AlignElements(
            leftElements.ToList(),
            rightElements.ToList(),
            GetMatchingText,
            match =>
            {
                // A pair is accepted when the matched text exceeds 25 characters or 30% of the
                // shorter text, whichever is larger. For texts of 200 and 100 characters the
                // threshold is max(25, 30) = 30, and for a 50-character shorter text it stays 25.
                var minTextLen = System.Math.Min(match.LeftTextLen, match.RightTextLen);
                var threshold = System.Math.Max(25f, minTextLen * 0.3f);
                return match.MatchingTextLen > threshold;
            }
        );
    }

    private static string GetMatchingText(IReadOnlyXElement element)
    {
        // Each paragraph's text is lowercased and put on its own line, so a change of case alone
        // does not prevent a match.
        return element.Descendants(W.p).Select(p => p.Value.ToLowerInvariant()).StringJoin("\n");
    }

    private static void AlignImages(IReadOnlyDocxPart leftPart, IReadOnlyDocxPart rightPart,
        IList<IReadOnlyXElement> leftImages, IList<IReadOnlyXElement> rightImages, ComparisonState state)
    {
        // Images whose hash cannot be computed are dropped and are never pre-aligned.
        var leftAlternateContents = leftImages.Select(elt => new HashedElt(elt, GetAltImageHash(elt, leftPart)))
            .Where(p => p.Hash != null)
            .ToList();
        var rightAlternateContents = rightImages.Select(elt => new HashedElt(elt, GetAltImageHash(elt, rightPart)))
            .Where(p => p.Hash != null)
            .ToList();

        foreach (var match in BlockElementAligner.AlignElements(
                     leftAlternateContents,
                     rightAlternateContents,
                     e => e.Hash!,
                     match => match.MatchingTextLen == System.Math.Max(match.LeftTextLen, match.RightTextLen),
                     false
                 ))
        {
            var specialCharacter = state.SpecialCharacterManager.GetNextSpecialCharacter<AlternateContentCodec>();
            state.PreAlignedElements.Add(specialCharacter, match.Left.Elt, match.Right.Elt);
        }
    }

    /// <summary>
    /// Builds one key from every picture in the block, joined by newlines in document order, and
    /// any null picture hash makes the whole key null. A block with no pictures yields an empty,
    /// non-null string and so stays a candidate. The part argument supplies relationships and is
    /// the right part when right-side images are hashed.
    /// </summary>
    private static string? GetAltImageHash(IReadOnlyXElement element, IReadOnlyDocxPart leftPart)
    {
        var relIds = element.Descendants(PIC.pic).Select(p => GetImageRelIdHash(p, leftPart)).ToList();
        if (relIds.Any(h => h == null))
        {
            return null;
        }

        return string.Join("\n", relIds.AssertAllNotNull());
    }

    private static IReadOnlyXElement? GetDrawing(IReadOnlyXElement element)
    {
        // Only the first drawing directly under the Choice element is considered. The Choice
        // itself is asserted to exist, while a missing drawing returns null.
        var drawing = element.Element(MC.Choice).AssertNotNull()
            .Elements(W.drawing)
            .FirstOrDefault();

        return drawing;
    }

    private static DrawingContentType GetContentType(IReadOnlyXElement element)
    {
        var drawing = GetDrawing(element);
        if (drawing != null)
        {
            return DrawingUtils.GetType(drawing);
        }

        // Blocks without such a drawing fall into Other, which none of the alignments here use.
        return DrawingContentType.Other;
    }

    // Return Image's Rel hash
    private static string? GetImageRelIdHash(IReadOnlyXElement element, IReadOnlyDocxPart part)
    {
        // The relationship id and its external flag tell the image hash where to find the image,
        // and the assertion limits input to pic elements.
        Lornetec.Utilities.NetStandard.Diagnostics.Assert.That(element.Name == PIC.pic);
        var (relId, isExternal) = ImageUtils.GetRelationShipId(element);
        return ImageUtils.GetImageHash(part, relId, isExternal);
    }
}
