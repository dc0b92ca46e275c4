using System;
using System.Linq;
using Lornetec.Docx.Format;
using Lornetec.Docx.Model.Styles.Properties;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Processor;

/// <summary>Normalises every section's <c>w:sectPr/w:pgSz</c> to a single target page size.</summary>
public static class DocxPageSizeNormalizer
{
    /// <summary>Normalises the page size of every section in-place; no OOXML validation, no pagination/EMF work.</summary>
    public static void ApplyInPlace(DocxDocument doc, PgSz target)
    {
        // Only the target's side lengths count, not its orientation. For example, 11906×16838
        // gives long side 16838 and short side 11906.
        var longSide = Math.Max(target.Width, target.Height);
        var shortSide = Math.Min(target.Width, target.Height);

        foreach (var sectPr in doc.MainDocxPart
                                  .XRoot.AssertNotNull()
                                  .Descendants(XNames.W.sectPr)
                                  .BufferOne())
        {
            sectPr.InsertOrReplaceInWmlOrder(OrientedTarget(sectPr, longSide, shortSide).ToXElement(),
                                             XNames.W.CT_SectPr);
        }
    }

    /// <summary>The per-section target: orientation from each section's existing dimensions.</summary>
    internal static PgSz OrientedTarget(IReadOnlyXElement sectPr, int longSide, int shortSide)
    {
        var existing = sectPr.Element(XNames.W.pgSz);
        // A section with no pgSz is treated as portrait.
        var existingIsLandscape = existing is not null && IsLandscape(PgSz.From(existing));

        return existingIsLandscape
            ? new PgSz(longSide, shortSide, PageOrientation.Landscape, null)
            : new PgSz(shortSide, longSide, PageOrientation.Portrait, null);
    }

    /// <summary>Landscape when the orientation is explicit, else when width &gt; height.</summary>
    private static bool IsLandscape(PgSz pgSz) =>
        pgSz.Orientation == PageOrientation.Landscape
        || (pgSz.Orientation is null && pgSz.Width > pgSz.Height);

    /// <summary>Loads <paramref name="source"/> with full package validation, normalises in-place, saves to <paramref name="destination"/>.</summary>
    public static Utilities.NetStandard.Files.FilePath WriteNormalizedCopy(
        Utilities.NetStandard.Files.FilePath source,
        Utilities.NetStandard.Files.FilePath destination,
        PgSz target)
    {
        // Validates the package on load. The using statement disposes the document after SaveAs
        // has written the copy.
        using var document = DocxDocument.Open(source, isEditable: true);
        ApplyInPlace(document, target);
        document.SaveAs(destination);
        return destination;
    }
}
