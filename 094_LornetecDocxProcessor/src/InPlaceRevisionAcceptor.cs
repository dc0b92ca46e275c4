using System.Linq;
using Lornetec.Docx.Format;
using Lornetec.Docx.Processor.AcceptorSteps;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Processor;

/// <summary>
/// Clean before WordModelFactory 
///     Apparently Word and OpenXml handle getting a DocxDocument in a dirty state then running it through the
///     accept operation differently than a DocxDocument completely accepted from the start. In particular
///     it appears to have to do with CaseMapping. Our processing will treat those two documents differently.
/// </summary>
/// <remarks>
/// Structural mutations between passes are irreducible: pass 1 walks while elements still exist,
/// pass 2's primitives are textual-descendant extracts that require the intermediate shape, and pass 3's
/// <c>moveTo</c> renames would collide with pass 1's marker removal. Keep the walks consolidated rather than splitting steps.
/// </remarks>
public static class InPlaceRevisionAcceptor
{
    /// <summary>
    /// Produce a new DocxDocument with all tracked changes accepted
    /// </summary>
    /// <param name="preserveAcceptedComments">True to keep the old comment properties (revision tracking) for accepted comments</param>
    public static DocxDocument AcceptRevisions(
        IReadOnlyDocxDocument source,
        bool preserveAcceptedComments)
    {
        // Accepts revisions on a clone, so the source document is never modified.
        var cleaned = source.Clone(true);
        AcceptRevisionsInPlace(cleaned, preserveAcceptedComments);
        return cleaned;
    }

    /// <summary>
    /// In-place implementation of RevisionAcceptor
    /// </summary>
    public static void AcceptRevisionsInPlace(
        DocxDocument document,
        bool preserveAcceptedComments)
    {
        foreach (var docxPart in document.ContentParts)
        {
            var xdoc = docxPart.XRoot;
            // Parts without an XML root are skipped.
            if (xdoc is not null)
            {
                AcceptRevisionsInPlaceInternal(xdoc, preserveAcceptedComments);
            }
        }

        // The styles part does not go through the four passes. It only has its pPrChange and
        // rPrChange records removed.
        if (document.MainDocxPart.StylesPart?.XRoot is not null)
        {
            AcceptRevisionsInPlaceInElement((XElement)document.MainDocxPart.StylesPart.XRoot);
        }
    }

    private static void AcceptRevisionsInPlaceInternal(XElement libDocument, bool preserveComments)
    {
        // Checked before any pass runs, so the flag reflects the part as it was received. Pass 1
        // removes move markers.
        var hasMvRunTo = libDocument.Descendants(XNames.W.moveFrom).Any();

        // The order of these passes is fixed. Pass 2 uses pass 1's result and the shape pass 1
        // leaves behind, and the last two passes expect the earlier ones to have run.
        ForwardSweep.Run(libDocument, preserveComments, out var pass1Result);
        StructuralMutations.Run(libDocument, pass1Result, hasMvRunTo);
        ParagraphMarkProcessing.Run(libDocument);
        CleanupSweep.Run(libDocument);
    }

    /// <summary>
    /// Removes properties from the styles part -- Word doesn't seem to mind, and some validation tools throw an exception
    /// </summary>
    // Remove Property elements for styles
    private static void AcceptRevisionsInPlaceInElement(XElement libDocument)
    {
        // Removing these change records keeps the current properties, which is the same as
        // accepting the property changes.
        libDocument.Descendants(XNames.W.pPrChange, XNames.W.rPrChange).Remove();
    }
}
