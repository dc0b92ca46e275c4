using Lornetec.Docx.Format;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Sweeper.Engine.Cleaners.Docx;

/// <summary>
///     Reports and removes XML comments found anywhere within the document's XML part trees.
/// </summary>
/// <remarks>
///     Comments are enumerated per part, on the tree each part holds, so that
///     <see cref="XNode.Remove" /> changes the tree the part will later write out.
/// </remarks>
internal sealed class XmlComments : IStep
{
    /// <summary>
    /// Emits one entry per comment, so identical comment texts in different places are reported
    /// separately.
    /// </summary>
    public void Scan(DocxDocument doc, FileScanBuilder report)
    {
        foreach (var comment in EnumerateComments(doc))
        {
            var entry = new MetadataEntry.XmlComment(comment.Value);
            report.Add(entry);
        }
    }

    public void Clean(IPolicy policy, DocxDocument doc, FileCleaningBuilder report)
    {
        // BufferOne keeps the enumerator one item ahead, so removing the current comment from its
        // tree does not break the walk over its siblings.
        foreach (var comment in EnumerateComments(doc).BufferOne())
        {
            var entry = new MetadataEntry.XmlComment(comment.Value);
            var action = policy.GetAction(report.Path, entry);
            report.Add(entry, action);

            switch (action)
            {
                case CleaningAction.Preserve:
                    break;

                case CleaningAction.Remove:
                case CleaningAction.StringReplace:
                    // Detaches the node from the part's own tree, so the change is written when
                    // the part is saved.
                    comment.Remove();
                    break;

                default:
                    throw new InvalidOperationException("Unexpected clean action: " + action.GetType().Name);
            }
        }
    }

    private static IEnumerable<XComment> EnumerateComments(DocxDocument doc)
    {
        foreach (var part in doc.AllXmlParts())
        {
            // Parts with no parsed root or no owning document hold no tree to search and are
            // skipped.
            if (part.XRoot?.Document is not { } xDoc)
            {
                continue;
            }

            foreach (var comment in XmlHelpers.EnumerateXmlComments(xDoc))
            {
                yield return comment;
            }
        }
    }
}
