/*
 * Accepting tracked formatting changes means deleting the change-record elements (rPrChange,
 * pPrChange and the table, row, exception and cell equivalents), which hold the earlier
 * properties, so the current formatting stays in force. Body-level passes edit each content part's
 * XML tree in place. The styles part is handled differently: its root is cloned, stripped and
 * written back through AddOrReplaceStylePart.
 */
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Format;

public static class RevisionProcessor
{
    /// <summary>
    /// Remove all style revisions from the document
    /// </summary>
    public static void AcceptAllStyleChanges(DocxDocument document)
    {
        AcceptParagraphStyleChanges(document);
        AcceptRunStyleChanges(document);
        AcceptTableStyleChanges(document);

        AcceptStylesPartRevisions(document);
    }

    /// <summary>
    /// Remove all run formatting (rPr) revisions from all the parts of a document
    /// </summary>
    public static void AcceptRunStyleChanges(DocxDocument document)
    {
        foreach (DocxPart contentPart in document.ContentParts)
        {
            // Parts whose XRoot is null are skipped by the null-conditional, so a part without
            // loaded XML is left alone.
            contentPart.XRoot?.Descendants(XNames.W.rPrChange).Remove();
        }
    }

    public static void AcceptParagraphStyleChanges(DocxDocument document)
    {
        foreach (DocxPart contentPart in document.ContentParts)
        {
            contentPart.XRoot?.Descendants(XNames.W.pPrChange).Remove();
        }
    }

    public static void AcceptTableStyleChanges(DocxDocument document)
    {
        foreach (DocxPart mainContentPart in document.ContentParts)
        {
            // Four change kinds are cleared here: table, row, table-level exception and cell
            // properties; the four queries run independently on the same root.
            mainContentPart.XRoot?.Descendants(XNames.W.tblPrChange).Remove();
            mainContentPart.XRoot?.Descendants(XNames.W.trPrChange).Remove();
            mainContentPart.XRoot?.Descendants(XNames.W.tblPrExChange).Remove();
            mainContentPart.XRoot?.Descendants(XNames.W.tcPrChange).Remove();
        }
    }

    /// <summary>
    /// Remove all style changes from the Styles Part of a document
    /// </summary>
    public static void AcceptStylesPartRevisions(DocxDocument document)
    {
        // A missing styles part makes the whole expression null, so the pattern fails and the
        // method returns without touching the document; a clone that is not an XElement also
        // returns.
        if (document.MainDocxPart.StylesPart?.XRoot.AssertNotNull().Clone() is not XElement root)
        {
            return;
        }

        root.Descendants(XNames.W.pPrChange).Remove();
        root.Descendants(XNames.W.rPrChange).Remove();
        // The edited clone only takes effect once it is passed back here.
        document.MainDocxPart.AddOrReplaceStylePart(root);
    }

    /// <summary>
    /// Only run-property changes are stripped here; pPrChange entries in the styles part are kept.
    /// </summary>
    public static void AcceptStylesPartRunRevisions(DocxDocument document)
    {
        if (document.MainDocxPart.StylesPart?.XRoot.AssertNotNull().Clone() is not XElement root)
        {
            return;
        }

        root.Descendants(XNames.W.rPrChange).Remove();
        document.MainDocxPart.AddOrReplaceStylePart(root);
    }
}
