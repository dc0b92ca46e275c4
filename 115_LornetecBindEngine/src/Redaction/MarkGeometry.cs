namespace Lornetec.Bind.Engine.Redaction;

using System.Text.Json.Nodes;
using Lornetec.Bind.Engine.Operations;
using Lornetec.Bind.Text;
using Lornetec.Bind.Types;

/// <summary>The mark geometry the engine compiles.</summary>
internal static class MarkGeometry
{
    public static void Text(JsonObject payload, IReadOnlyList<Quad> coverage,
        IReadOnlyList<GlyphId> glyphs, IReadOnlyList<Quad> boxes)
    {
        // The coverage always sets rects. The intent is replaced whole, so it holds either glyphs
        // or rects, never both.
        payload["rects"] = Rects(coverage);
        // With glyphs the intent is recorded by their identity; without, by the rects of the boxes.
        payload["intent"] = glyphs is { Count: > 0 }
            ? new JsonObject { ["glyphs"] = new JsonArray(GlyphSet.Encode(glyphs).Select(g => (JsonNode)g).ToArray()) }
            : new JsonObject { ["rects"] = Rects(boxes) };
    }

    /// <summary>
    /// A selection is pruned to the glyphs of this version it covers. When it is not a selection, there is no page,
    /// or it covers no glyph, the sent rects are snapped instead.
    /// </summary>
    public static void Sent(JsonObject payload, PageText? page, bool selection)
    {
        // Selection is only tried with both a selection and a page. Snap still runs when the
        // selection covers no glyph.
        if (!selection || page is null || !Selection(payload, page))
        {
            Snap(payload, page);
        }
    }

    /// <summary>Re-derives the rects and the intent from the glyphs under the sent rects.</summary>
    private static bool Selection(JsonObject payload, PageText page)
    {
        // The sent rects are replaced only when they cover at least one glyph; otherwise the
        // payload is left for Snap.
        var cover = BundleMarks.Under(page, BundleMarks.Quads(MatterJson.Read<List<PdfRect>>(payload["rects"])));
        if (cover.Count == 0)
        {
            return false;
        }

        Text(payload, HitGeometry.Rects(page.Glyphs, cover), HitGeometry.Identity(page.Glyphs, cover),
            HitGeometry.Boxes(page.Glyphs, cover));
        return true;
    }

    private static void Snap(JsonObject payload, PageText? page)
    {
        var sent = MatterJson.Read<List<PdfRect>>(payload["rects"]);
        // With no page or no sent rects, the payload stays exactly as sent, intent included.
        if (page is null || sent.Count == 0)
        {
            return;
        }

        // The sent rects are extended by the rects of the glyphs they remove on this version.
        var quads = BundleMarks.Quads(sent);
        var removed = GlyphRemoval.Removed(page, quads);
        if (removed.Count == 0)
        {
            return;
        }

        // The rects as sent are kept as the intent.
        payload["intent"] = new JsonObject { ["rects"] = payload["rects"]!.DeepClone() };
        // This must follow the intent copy, which reads the sent rects before they are
        // overwritten. Sent quads come first, then the removed glyphs' rects in sorted order.
        payload["rects"] = Rects([.. quads, .. HitGeometry.Rects(page.Glyphs, removed.Order())]);
    }

    /// <summary>The words on a page — what a word-mode click can hit.</summary>
    public static IReadOnlyList<(string Text, HitSpan Span, IReadOnlyList<Quad> Glyphs)> Words(PageText page)
    {
        // Words that map to no glyph rect are dropped, so a click can never hit them.
        IReadOnlyList<(string, HitSpan, IReadOnlyList<Quad>)> words =
        [
            .. System.Text.RegularExpressions.Regex.Matches(page.Text, @"\S+")
                .Select(w => (w.Value, new HitSpan(w.Index, w.Length)))
                .Select(w => (w.Item1, w.Item2, (IReadOnlyList<Quad>)HitGeometry.Rects(page.Glyphs, w.Item2)))
                .Where(w => w.Item3.Count > 0),
        ];
        return words;
    }

    private static JsonArray Rects(IEnumerable<Quad> quads) => new(quads
        .Select(q => FindRunner.RectOf(q))
        .Select(r => (JsonNode)new JsonObject { ["x"] = r.X, ["y"] = r.Y, ["w"] = r.W, ["h"] = r.H })
        .ToArray());
}
