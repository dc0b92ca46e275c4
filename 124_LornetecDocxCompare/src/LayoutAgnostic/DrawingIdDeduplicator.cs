/*
 * Makes drawing ids unique across the whole document by passing one UniqueIdManager to
 * ImageUtils.EnsureUniqueDrawingIds for every content part that has an XML root.
 */
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;

namespace Lornetec.Docx.Compare.LayoutAgnostic;

internal static class DrawingIdDeduplicator
{
    public static void EnsureUnique(DocxDocument document)
    {
        var idManager = new UniqueIdManager();

        foreach (var part in document.ContentParts)
        {
            var root = part.XRoot;
            if (root != null)
            {
                ImageUtils.EnsureUniqueDrawingIds(root, idManager);
            }
        }
    }
}
