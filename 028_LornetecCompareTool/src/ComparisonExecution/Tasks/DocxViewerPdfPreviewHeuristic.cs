/*
 * Decides whether to generate a preview PDF, returning true when the larger of the two files has
 * more than 10 pages or more than 3000 words.
 */
using System;
using Lornetec.CompareRunner;
using Lornetec.CompareRunner.Messages;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.CompareTool.ComparisonExecution.Tasks;

public static class DocxViewerPdfPreviewHeuristic
{
    public static bool ShouldGeneratePreviewPdf(ICompareFile left, ICompareFile right)
    {
        var leftPageCount = GetPageCount(left);
        var rightPageCount = GetPageCount(right);
        var leftWordCount = GetWordCount(left);
        var rightWordCount = GetWordCount(right);

        return Math.Max(leftPageCount, rightPageCount) > 10
            || Math.Max(leftWordCount, rightWordCount) > 3000;
    }

    static int GetPageCount(ICompareFile file)
    {
        // The value passed to ToInt equals the page threshold, so a count that falls back to it
        // reads as 10 and cannot on its own trigger a preview.
        return file.Metadata.ValueOrDefault(MetadataKey.PageCount).ToInt(10);
    }

    static int GetWordCount(ICompareFile file)
    {
        // The same holds for words: a fallback of 3000 is not above the threshold.
        return file.Metadata.ValueOrDefault(MetadataKey.NumberOfWords).ToInt(3000);
    }
}
