/*
 * Produces the XML for deleting an element taken from the left document. The element is encoded
 * into atoms, passed through AtomDiffer.DeleteAtoms, and decoded back into elements.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Format;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Diff;

internal static class XElementDeleter
{
    public static IEnumerable<XElement> Delete(
        IReadOnlyXElement element,
        IReadOnlyDocxPart leftPart,
        DocxPart revisionPart,
        ComparisonState state
    )
    {
        // Wraps the element in a parent of the same name, or "dummy" when it has none, so that
        // DeleteChildren handles the element itself as a child.
        var root = new XElement(element.Parent?.Name ?? "dummy", element);

        return DeleteChildren(root, leftPart, revisionPart, state);
    }

    public static IEnumerable<XElement> DeleteChildren(
        IReadOnlyXElement element,
        IReadOnlyDocxPart leftPart,
        DocxPart revisionPart,
        ComparisonState state
    )
    {
        try
        {
            // Only the left part is set in the context. The finally block pops it even when
            // encoding or decoding throws.
            state.PartContext.PushContext(leftPart, null, revisionPart);

            var atoms = state.XElementCodec.Encode(element, leftPart).ToArray();
            var differences = AtomDiffer.DeleteAtoms(atoms, state);

            // The results are materialized here so that decoding runs while the context is still
            // pushed.
            var decoded = state
                .XElementCodec.Decode(differences)
                .ToArray()
                .SelectMany(node => node.ToXElements(state))
                .ToArray();

            return decoded;
        }
        finally
        {
            state.PartContext.PopContext();
        }
    }
}
