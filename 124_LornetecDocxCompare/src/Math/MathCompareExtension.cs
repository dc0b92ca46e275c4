/*
 * Gates math comparison: only an OMath or OMathParagraph qualifies, and only when all its
 * descendants are math nodes or zero-weight bookmark and comment markers.
 */
using System;
using System.Linq;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Content.Math;

namespace Lornetec.Docx.Compare.Math;

internal static class MathCompareExtension
{
    public static bool IsMathCompareSupported(this DocxContentContainer content)
    {
        if (content is OMath or OMathParagraph)
        {
            return content.Descendants().All(d => IsMath(d) || IsZeroWeightNode(d));
        }

        // Any other container type is rejected, even one that holds only math.
        return false;
    }

    private static bool IsMath(this IDocxContent content) =>
        content is OMath or MathArgument or MathElement or MathText;

    public static bool IsZeroWeightNode(this IDocxContent content) =>
        content is BookmarkStart or BookmarkEnd or CommentRangeStart or CommentRangeEnd or CommentReference;
}
