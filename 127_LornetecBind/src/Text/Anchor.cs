using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Lornetec.Bind.Text;

public abstract record Anchor
{
    // Bound text with its surrounding context.
    public sealed record Text(
        TextRange Range,
        // The thing being anchored: verification reads the document here
        string Covered,
        string Before,
        string After,
        TextOrigin Origin) : Anchor;

    // Bound image; objecthash+D-hash off rasters, visual-similarity
    // threshold.
    public sealed record Image(string ObjectHash, ulong DHash, Quad RectInImage) : Anchor;

    // No bound image; a thumbnail of the area instead.
    public sealed record Region(byte[] Thumb, Quad Rect) : Anchor;

    // Noted for fingerprinting/demoting.
    public sealed record Page(string Fingerprint) : Anchor;
}

// Per-page hash of page size, non-furniture text and image hashes.
public static class PageFingerprint
{
    public static string[] Of(DocumentText document, MarkInventory inventory)
    {
        IReadOnlySet<(int Page, int Line)> furniture = Furniture.Lines(document);
        string[] result = new string[document.Pages.Count];
        for (int p = 0; p < document.Pages.Count; ++p)
        {
            PageText page = document.Pages[p];
            // Line indexes count '\n'-separated lines, matching the furniture set's keys.
            string[] nonFurniture = page.Text.Split('\n')
                .Where((_, line) => !furniture.Contains((p, line)))
                .ToArray();
            string text = JoinedText.Collapse(string.Join('\n', nonFurniture));
            // Image hashes are sorted ordinally so the order of the inventory never changes the
            // page hash.
            var images = inventory.Images
                .Where((i) => i.Page == page.Page)
                .Select((i) => i.ObjectHash)
                .Order(StringComparer.Ordinal)
                .ToList();
            // Pages with neither text nor images are skipped, so their slot stays null.
            if (text.Length == 0 && images.Count == 0) continue;
            // Image-unknown pages stay empty: never flag change against
            // an unverified inventory.
            if (!inventory.ImagesKnown(page.Page)) continue;
            // Invariant culture with F1 keeps the size text stable across locales. A 612 by 792
            // page gives "612.0x792.0", and sizes within rounding of one decimal hash alike.
            string material = string.Create(CultureInfo.InvariantCulture,
                $"{page.Size.Width:F1}x{page.Size.Height:F1}\n{text}\n{string.Join(' ', images)}");
            result[p] = Convert.ToHexStringLower(
                SHA256.HashData(Encoding.UTF8.GetBytes(material)));
        }
        return result;
    }
}
