/*
 * Produces the XML for inserting an element taken from the right document. The element is encoded
 * into atoms, passed through AtomDiffer.InsertAtoms, and decoded back into elements.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Format;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Diff;

internal static class XElementInserter
{
    public static IEnumerable<XElement> Insert(
        IReadOnlyXElement element,
        IReadOnlyDocxPart rightPart,
        DocxPart revisionPart,
        ComparisonState state
    )
    {
        // Wraps the element in a parent of the same name, or "dummy" when it has none, so that
        // InsertChildren handles the element itself as a child.
        var root = new XElement(element.Parent?.Name ?? "dummy", element);

        return InsertChildren(root, rightPart, revisionPart, state);
    }

    public static IEnumerable<XElement> InsertChildren(
        IReadOnlyXElement element,
        IReadOnlyDocxPart rightPart,
        DocxPart revisionPart,
        ComparisonState state
    )
    {
        try
        {
            // Only the right part is set in the context. The finally block pops it even when
            // encoding or decoding throws.
            state.PartContext.PushContext(null, rightPart, revisionPart);

            var atoms = state.XElementCodec.Encode(element, rightPart).ToArray();
            var differences = AtomDiffer.InsertAtoms(atoms, state);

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
