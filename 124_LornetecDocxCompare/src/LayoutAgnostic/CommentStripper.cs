/*
 * Removes every comment from the output. When a comments part exists it is flushed with an empty
 * collection, and then each comment reference and range marker in the body is deleted.
 */
using System.Xml.Linq;
using Lornetec.Docx.Format;
using Lornetec.Docx.Format.Comments;
using Lornetec.Docx.Schema;

namespace Lornetec.Docx.Compare.LayoutAgnostic;

internal static class CommentStripper
{
    public static void StripStructureComments(DocxDocument output)
    {
        if (output.MainDocxPart.CommentsPart is not null)
        {
            LaCommentParts.Flush(output, CommentCollection.Empty);
        }

        var body = output.MainDocxPart.XRoot.Element(XNames.W.body);
        if (body is null)
        {
            return;
        }

        foreach (var marker in body.Descendants()
                     .Where(static element => element.Name == XNames.W.commentReference || element.Name == XNames.W.commentRangeStart ||
                                              element.Name == XNames.W.commentRangeEnd)
                     .ToArray())
        {
            var parent = marker.Parent;
            marker.Remove();

            // A run is removed only when the marker was its last child; a run that also holds
            // w:rPr or text stays.
            if (parent is not null && parent.Name == XNames.W.r && !parent.Elements().Any())
            {
                parent.Remove();
            }
        }
    }
}
