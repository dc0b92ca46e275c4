/*
 * Pairs the paragraphs of two collections by their plain text: each side's text is extracted,
 * trailing empty paragraphs are dropped, and both lists go to TextListAligner.
 */
using Aspose.Slides;
using Lornetec.Pptx.Redline.Extensions;
using Lornetec.Utilities.NetStandard.Algorithms;
using System;
using System.Collections.Generic;
using System.Linq;

#nullable enable

namespace Lornetec.Pptx.Redline.Comparison;

internal static class ParagraphsAligner {
    public static IEnumerable<AlignmentPair> Align(IParagraphCollection left, IParagraphCollection right) {
        var leftParagraphs = StripEmpty(left.Select(p => p.ExtractText()).ToArray());
        var rightParagraphs = StripEmpty(right.Select(p => p.ExtractText()).ToArray());
        return TextListAligner.Align(leftParagraphs, rightParagraphs, matchRatioThreshold: 0.2f);
    }

    private static string[] StripEmpty(string[] paragraphs) {
        // Only trailing empty entries are removed, so ["a", "", "b", "", ""] becomes ["a", "",
        // "b"] and the inner blank is kept.
        return paragraphs.Reverse().SkipWhile(string.IsNullOrEmpty).Reverse().ToArray();
    }
}
