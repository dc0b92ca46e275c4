using System.Text;
using System.Text.Json.Nodes;
using Lornetec.Bind.Engine.Views;
using Lornetec.Bind.Text;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Redaction;

/// <summary>
/// Where each bundle redaction mark lands on the burned bytes. The mark travels as data; we resolve
/// it with the same geometry the UI highlighted, order-free and idempotent.
/// "Rasterise the page as image" is a whole-page mark.
/// The expected set is every bundle-mark redaction the burn applies that is live, current-version,
/// and in the bundle's audience; the set selects.
/// </summary>
internal static class BundleMarks
{
    public static IReadOnlyList<PlanMark> Applied(ViewMatter view, string audienceId, string documentId, int version, IMarkTargets targets)
    {
        var marks = new List<PlanMark>();
        var unresolved = new Dictionary<string, string>(StringComparer.Ordinal);
        var selection = Burned(view, audienceId, documentId, version);
        foreach (var op in selection.Rasterised)
        {
            if (op.Page is int page) marks.Add(new PlanMark.RasterPage(op.Id, page));
            else unresolved[op.Id] = "no page";
        }
        foreach (var (mark, op) in selection.Marks)
        {
            // Reset for each mark so a target's reason never carries over to the next mark.
            string reason = null;
            var plan = op.Kind switch
            {
// A box/quad redaction resolves on its own geometry — the PDF path.
                "redactRects" when ViewMatter.PageOf(mark, op) is int rectsPage =>
                    Area(mark, rectsPage, Quads(view.RectsOf(mark, op)), view.IntentOf(mark, op)) is { } area
                        ? (IEnumerable<PlanMark>)new[] { area } : Array.Empty<PlanMark>(),
                "redactPage" when ViewMatter.PageOf(mark, op) is int page =>
                    new[] { (PlanMark)new PlanMark.WholePage(mark.Id, page) },
                "redactImage" when ViewMatter.PageOf(mark, op) is int imagePage =>
                    op.PayloadString("imageRef") is { } imageRef
                        ? (IEnumerable<PlanMark>)targets.Image(mark, imageRef, out reason).Select(i => (PlanMark)new PlanMark.WholeImage(mark.Id, imagePage, i)).ToList()
                        : Array.Empty<PlanMark>(),
// An object mark resolves to the objects its targets burn.
                "redactObject" when mark.Object is { } target =>
                    targets.Object(mark, target, out reason) is { } objects
                        ? (IEnumerable<PlanMark>)new[] { new PlanMark.Object(mark.Id, objects) } : Array.Empty<PlanMark>(),
                _ => Array.Empty<PlanMark>(),
            };
            var resolved = plan.ToList();
            // An empty plan covers a page-less mark, a missing imageRef, no matching image or
            // object, and an intent that Area rejects.
            if (resolved.Count == 0)
                unresolved[mark.Id] = reason ?? "no target";
            else
                marks.AddRange(resolved.Select(p => p with { Reason = view.MarkValues(mark).Reason is { } r ? BuiltIns.ReasonName(r) : null }));
        }
        // Every failure is gathered first, so one exception lists every unresolved mark and
        // rasterise decision.
        if (unresolved.Count > 0) throw new RedactionPlanException("unresolved marks", unresolved);
        return marks;
    }

    /// <summary>
    /// The bundle's marks and rasterise decisions it can actually apply, in mark order: live,
    /// current-version, in the bundle's audience.
    /// </summary>
    public static Selection Burned(ViewMatter view, string audienceId, string documentId, int version)
    {
        var marks = new List<(Mark Mark, ViewOp Creation)>();
        marks.AddRange(view.LiveMarks().Where(x =>
            x.Mark.DocumentId == documentId && x.Mark.SourceVersion == version
            && view.State(x.Creation) == OperationState.Applied
            && view.AppliesSet(audienceId, view.MarkValues(x.Mark).Item1)));
        var rasterised = new List<ViewOp>();
        rasterised.AddRange(view.Ops.Where(o => o.Kind == "redactPageAsImage" && o.DocumentId == documentId && o.SourceVersion == version && view.State(o) == OperationState.Applied));
        return new Selection(marks, rasterised);
    }

    /// <summary>
    /// Every mark the burn should apply: applied, current-version redactions whose final redaction
    /// set — the latest amendment, then the latest set-selecting op — is in the audience, plus the
    /// applied rasterise decisions. An applied redaction without a mark is an error.
    /// </summary>
    public static IReadOnlySet<string> Expected(ViewMatter view, string audienceId, string documentId, int version)
    {
        // ToDictionary throws if two marks share an id.
        var byId = view.Marks.ToDictionary(m => m.Id, m => m.SourceVersion);
        // An orphan with no version is treated as current-version, so it still fails the plan.
        var orphans = view.Ops.Where(o => o.IsRedaction && o.MarkId == null && o.DocumentId == documentId && (o.SourceVersion ?? version) == version && view.State(o) == OperationState.Applied).Select(o => o.Id).ToList();
        if (orphans.Count > 0) throw new RedactionPlanException("applied redactions without a mark", orphans);
        var expected = new HashSet<string>(StringComparer.Ordinal);
        foreach (var op in view.Ops)
        {
            if (!op.IsRedaction || op.MarkId is not { } markId || op.DocumentId != documentId) continue;
            // An op with no version of its own takes its mark's version. A mark id that is not in
            // Marks gives 0 here.
            if ((op.SourceVersion ?? byId.GetValueOrDefault(markId)) != version || view.State(op) != OperationState.Applied) continue;
            var setId = op.PayloadString("redactionSetId");
            // Amendments are read in history order and the last one wins. Applied setRedactionSet
            // ops below then override any amendment, and the last one in Ops order wins.
            foreach (var h in op.History)
                if (h.Amended is { } amend) setId = amend.After.RedactionSetId;
            foreach (var sel in view.Ops.Where(o => o.Kind == "setRedactionSet" && o.PayloadString("markId") == markId && view.State(o) == OperationState.Applied))
                setId = sel.PayloadString("redactionSetId");
            if (view.AppliesSet(audienceId, setId)) expected.Add(markId);
        }
        foreach (var op in view.Ops)
            if (op.Kind == "redactPageAsImage" && op.DocumentId == documentId && op.SourceVersion == version && view.State(op) == OperationState.Applied)
                expected.Add(op.Id);
        return expected;
    }

    /// <summary>
    /// Applied rotations as the burn bakes them: one net turn per page, relative to the burned
    /// version's upright frame.
    /// </summary>
    public static PageOpsPlan PageOps(ViewMatter view, string documentId, int version)
    {
        var rotations = new List<PageRotation>();
        rotations.AddRange(view.Ops.Where(o => o.Kind == "rotate" && o.DocumentId == documentId && o.SourceVersion == version && o.Page is not null && view.State(o) == OperationState.Applied)
            .GroupBy(o => o.Page!.Value)
            .Select(g => new PageRotation(g.Key, ((g.Sum(o => (int?)o.Payload["degrees"] ?? 0) % 360) + 360) % 360))
            .Where(r => r.Degrees != 0)
            .OrderBy(r => r.Page));
        return new PageOpsPlan(rotations);
    }

    /// <summary>
    /// The terms exemption geometry for one document: the rects and objects of
    /// current-version marks the burn does not apply — staged, withdrawn, or applied outside the
    /// audience's set — so a term they shield stays shielded.
    /// </summary>
    public static TermExemptions Exempt(ViewMatter view, string audienceId, string documentId, int version, IMarkTargets targets)
    {
        var quads = new Dictionary<int, IReadOnlyList<Quad>>();
        var objects = new List<ObjectRef>();
        foreach (var mark in view.Marks)
        {
            if (mark.DocumentId != documentId || mark.SourceVersion != version) continue;
            if (view.Creating(mark) is not { } creation) continue;
            var state = view.State(creation);
            // Only marks the burn leaves in place are kept: those staged, withdrawn, or applied
            // under a set this audience does not apply. Marks with no creating op are skipped.
            var live = state is OperationState.Staged or OperationState.Withdrawn
                       || (state == OperationState.Applied && !view.AppliesSet(audienceId, view.MarkValues(mark).Item1));
            if (!live) continue;
            if (creation.Kind == "redactRects" && ViewMatter.PageOf(mark, creation) is int page)
                quads[page] = [.. quads.GetValueOrDefault(page) ?? Array.Empty<Quad>(), .. Quads(view.RectsOf(mark, creation))];
            else if (creation.Kind == "redactObject" && mark.Object is { } target && targets.Object(mark, target, out _) is { } burned)
                objects.Add(burned.Target);
        }
        return new TermExemptions(quads, objects);
    }

    /// <summary>
    /// A glyph intent takes priority over intent rects. Null means the intent selects nothing, and
    /// the caller counts that mark as unresolved.
    /// </summary>
    private static PlanMark.Area Area(Mark mark, int page, IReadOnlyList<Quad> rects, MarkIntent intent) =>
        intent switch
        {
            null => new PlanMark.Area(mark.Id, page, rects, null),
            { Glyphs: { } glyphs } => GlyphSet.Decode(glyphs) is { Count: > 0 } decoded
                ? new PlanMark.Area(mark.Id, page, rects, new PlanIntent(decoded, Array.Empty<Quad>())) : null,
            { Rects: { Count: > 0 } intentRects } => new PlanMark.Area(mark.Id, page, rects, new PlanIntent(null, Quads(intentRects))),
            _ => null,
        };

    /// <summary>
    /// The glyph span covering a mark's rects on its page in the burned text:
    /// the bounding range of the visible glyphs whose boxes lie in the rects; null when nothing
    /// there carries text coordinates.
    /// </summary>
    public static HitSpan? HitOf(PageText text, IReadOnlyList<Quad> rects)
    {
        int start = int.MaxValue, end = -1;
        foreach (var glyph in text.Glyphs)
            if (glyph.TextLength != 0 && Covered(glyph.Box, rects))
            {
                start = Math.Min(start, glyph.TextStart);
                end = Math.Max(end, glyph.TextStart + glyph.TextLength);
            }
        // end stays -1 only when no glyph with text was covered.
        return end < 0 ? null : new HitSpan(start, end - start);
    }

    /// <summary>
    /// The indices of the glyphs under one redact op's rects on a page of a burned text.
    /// A dehyphenation hyphen has no text of its own, so it counts when it is
    /// hit or when its line's last glyph was hit, and it leaves that line state unchanged.
    /// </summary>
    public static IReadOnlyList<int> Under(PageText text, IReadOnlyList<Quad> rects)
    {
        var indices = new List<int>();
        bool lineHit = false;
        for (var i = 0; i < text.Glyphs.Count; i++)
        {
            var glyph = text.Glyphs[i];
            bool hyphen = glyph.TextLength == 0 && glyph.Flags.HasFlag(GlyphFlags.Hyphen);
            // A glyph counts only when its centre is in a rect and it is at most 1.5 times that
            // rect's height. A rect 10 high takes glyphs up to 15 high, so a thin strike over a
            // line does not take a tall neighbour.
            bool hit = rects.Any(r => Covered(glyph.Box, [r]) && Height(glyph.Box) <= 1.5f * Height(r));
            // A zero-length hyphen counts when it is hit itself or when the last non-hyphen glyph
            // before it was hit. It never updates lineHit, so a run of hyphens all follow the same
            // glyph.
            if (hyphen ? lineHit || hit : hit) indices.Add(i);
            if (!hyphen) lineHit = hit;
        }
        return indices;
    }

    /// <summary>
    /// The text under a redact op's rects on its page, read from the burned text
    /// with soft hyphens dropped and whitespace collapsed; null when nothing there carries text.
    /// </summary>
    public static string? HitText(ViewMatter view, Mark mark, ViewOp op, DocumentText text)
    {
        if (ViewMatter.PageOf(mark, op) is not int page || text?.Pages.FirstOrDefault(p => p.Page == page) is not { } pageText) return null;
        var rects = Quads(view.RectsOf(mark, op));
        // Glyphs are read in text order, not box order, so the joined text follows the burned text
        // stream.
        var glyphs = pageText.Glyphs.Where(g => g.TextLength > 0 && Covered(g.Box, rects)).OrderBy(g => g.TextStart).ToList();
        var joined = new StringBuilder();
        int end = -1;
        foreach (var g in glyphs)
        {
            // A space is added only when the text between two glyphs holds whitespace. Adjacent or
            // overlapping glyphs are joined with nothing between them.
            if (end >= 0 && g.TextStart > end && pageText.Text[end..g.TextStart].Any(char.IsWhiteSpace)) joined.Append(' ');
            joined.Append(pageText.Text, g.TextStart, g.TextLength);
            end = g.TextStart + g.TextLength;
        }
        // Soft hyphens are removed before splitting. Splitting on null splits on any whitespace
        // and drops empty pieces, so runs of whitespace become one space.
        var result = string.Join(' ', joined.ToString().Replace("\u00AD", "", StringComparison.Ordinal).Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries));
        return result.Length == 0 ? null : result;
    }

    private static float Height(Quad q) => Math.Max(Math.Max(q.P0.Y, q.P1.Y), Math.Max(q.P2.Y, q.P3.Y)) - Math.Min(Math.Min(q.P0.Y, q.P1.Y), Math.Min(q.P2.Y, q.P3.Y));

    private static bool Covered(Quad a, IReadOnlyList<Quad> b)
    {
        // Coverage tests the glyph's centre against each rect's axis-aligned bounds, so a glyph
        // counts when more than half of it sits inside, even if its edges stick out.
        var cx = (a.P0.X + a.P1.X + a.P2.X + a.P3.X) / 4;
        var cy = (a.P0.Y + a.P1.Y + a.P2.Y + a.P3.Y) / 4;
        return b.Any(r => cx >= Math.Min(Math.Min(r.P0.X, r.P1.X), Math.Min(r.P2.X, r.P3.X)) && cx <= Math.Max(Math.Max(r.P0.X, r.P1.X), Math.Max(r.P2.X, r.P3.X))
                          && cy >= Math.Min(Math.Min(r.P0.Y, r.P1.Y), Math.Min(r.P2.Y, r.P3.Y)) && cy <= Math.Max(Math.Max(r.P0.Y, r.P1.Y), Math.Max(r.P2.Y, r.P3.Y)));
    }

    public static IReadOnlyList<Quad> Quads(IReadOnlyList<PdfRect> rects) => [.. rects.Select(r => Quad.FromRect((float)r.X, (float)r.Y, (float)r.W, (float)r.H))];

    /// <summary>The marks and rasterise decisions one bundle applies, burned or expected.</summary>
    public sealed record Selection(
        IReadOnlyList<(Mark Mark, ViewOp Creation)> Marks,
        IReadOnlyList<ViewOp> Rasterised);
}
