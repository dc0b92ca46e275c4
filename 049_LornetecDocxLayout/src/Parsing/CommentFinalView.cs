using System.Runtime.CompilerServices;
using Lornetec.Docx.Layout.Model;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;

namespace Lornetec.Docx.Layout.Parsing;

/// <summary>The final-view subtree of a comment: its content with deleted spans dropped and move-froms dropped (§17.13.4.2).</summary>
internal static class CommentFinalView
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static OpenXmlElement Of(OpenXmlElement comment)
    {
        // Works on a deep clone, so the source comment is never changed.
        var clone = comment.CloneNode(true);
        // The list is built before removal because removing nodes during Descendants enumeration
        // would break it; nested matches just go with their ancestor.
        var stale = clone.Descendants().Where(IsRevision).ToList();
        foreach (var node in stale)
            node.Remove();
        return clone;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    static bool IsRevision(OpenXmlElement element)
        => element is DeletedRun or MoveFromRun;
}
