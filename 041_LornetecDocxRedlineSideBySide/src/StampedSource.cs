/*
 * Turns a .docx into a copy where each paragraph carries a w14:paraId. Build opens the input,
 * converts it to the transitional schema, accepts any tracked revisions, optionally hard-codes
 * numbering, then stamps ids and saves. StampParaIds numbers the paragraphs of each content part
 * that has an XML root from one shared counter, avoiding ids used in the comments part, and calls
 * DeclareW14 first so the attribute's prefix is declared.
 */
using System;
using System.Globalization;
using System.Linq;
using Lornetec.Docx.Compare.LayoutAgnostic;
using Lornetec.Docx.Format;
using Lornetec.Docx.Processor;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.RedlineSideBySide;

internal static class StampedSource
{
    /// <param name="preserveAcceptedComments">
    /// Forwarded straight to <see cref="InPlaceRevisionAcceptor.AcceptRevisionsInPlace"/>
    /// when the source's tracked revisions are accepted.
    /// </param>
    public static void Build(string inputPath, string outputPath, bool hardCodeNumbering = false, bool preserveAcceptedComments = false)
    {
        using var manipulationDocument = DocxDocument.Open(inputPath);
        var transitionalDocument = manipulationDocument.ToTransitionalSchema();

        // Disposes the converted document only when it is a separate instance, so the opened
        // document is not disposed twice.
        using var _ = ReferenceEquals(transitionalDocument, manipulationDocument) ? null : transitionalDocument;

        if (TrackedRevisionHelper.HasTrackedRevisions(transitionalDocument))
        {
            InPlaceRevisionAcceptor.AcceptRevisionsInPlace(
                transitionalDocument,
                preserveAcceptedComments);
        }

        if (hardCodeNumbering)
        {
            LayoutAgnosticContentSource.HardCodeNumbering(transitionalDocument);
        }

        // Stamping comes after acceptance and numbering so the ids land on the paragraphs that are
        // saved.
        StampParaIds(transitionalDocument);

        transitionalDocument.SaveAs(outputPath);
    }

    /// <summary>
    /// Gives every paragraph of the content parts a sequential <c>w14:paraId</c>, skipping
    /// the ids already used by paragraphs of the comments part.
    /// </summary>
    private static void StampParaIds(DocxDocument document)
    {
        // An absent comments part or root gives an empty set, and OfType drops paragraphs without
        // a paraId.
        var usedParaIds = document.MainDocxPart.CommentsPart?.XRoot
                              ?.Descendants(XNames.W.p)
                              .Select(p => p.Attribute(XNames.W14.paraId)?.Value)
                              .OfType<string>()
                              .ToHashSet()
                          ?? [];

        // One counter for all parts keeps ids unique across the whole document.
        var nextId = 1;

        foreach (var part in document.ContentParts)
        {
            if (part.XRoot is not { } root)
                continue;

            DeclareW14(root);

            foreach (var paragraph in root.Descendants(XNames.W.p))
            {
                string paraId;
                do
                {
                    // Eight uppercase hex digits: 1 gives 00000001 and 26 gives 0000001A. A value
                    // already used in comments is skipped.
                    paraId = (nextId++).ToString("X8", CultureInfo.InvariantCulture);
                }
                while (usedParaIds.Contains(paraId));

                paragraph.SetAttributeValue(XNames.W14.paraId, paraId);
            }
        }
    }

    /// <summary>
    /// Declares the <c>w14</c> and <c>mc</c> namespaces on the part root and lists
    /// <c>w14</c> as ignorable.
    /// </summary>
    private static void DeclareW14(XElement root)
    {
        if (root.GetNamespaceOfPrefix("w14") is null)
            root.Add(XNames.W14.GetDeclaration());

        if (root.GetNamespaceOfPrefix("mc") is null)
            root.Add(new XAttribute(XNamespace.Xmlns + "mc", XNames.MC.Ignorable.NamespaceName));

        var (ignorable, isNewAttribute) = root.GetOrCreateAttribute(XNames.MC.Ignorable);
        if (isNewAttribute)
        {
            ignorable.Value = "w14";
        }
        else if (!ignorable.Value.Split(' ').Contains("w14"))
        {
            // An existing list such as "w15" becomes "w15 w14".
            ignorable.Value += " w14";
        }
    }
}
