using System.Globalization;
using System.Text;
using Lornetec.PDF.Qpdf;
using Lornetec.PDF.Qpdf.Models;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Graphics.Operations;

namespace Lornetec.Bind.Pdf;

/// <summary>
/// Writes operator-level edits back into an opened <see cref="QPdfPage"/>.
/// </summary>
/// <remarks>
/// <para>
/// Form-XObject: an edited form's stream is cloned with its spliced data and, when images inside
/// it are redirected, a copy of its own <c>/Resources</c>; the invoking <c>/Do</c> is repointed at
/// the clone under a fresh name in the frame's <c>/Resources</c>.
/// </para>
/// </remarks>
internal sealed class PageContentWriter
{
    private readonly QPdfDoc _doc;
    private readonly QPdfPage _page;
    private readonly ContentFrame _root;
    private readonly Dictionary<ContentFrame, SortedDictionary< int, string>> _edits = [];
    /// <summary>op → (name, original indirect ref, replacement stream, output matrix)</summary>
    private readonly Dictionary<ContentFrame, Dictionary<int, ImageRedirect>> _swaps = [];
    private string? _conflict;
    private readonly List<(ContentFrame Frame, QPdfStream Stream)> _clones = [];

    public PageContentWriter(QPdfDoc doc, QPdfPage page, ContentFrame root)
    {
        _doc = doc;
        _page = page;
        _root = root;
    }

    /// <summary>The form streams cloned by this edit, each with the frame it replaces.</summary>
    public List<(ContentFrame Frame, QPdfStream Stream)> Cloned => _clones;

    /// <summary>Every image whose <c>/Do</c> is being repointed, per frame.</summary>
    public IEnumerable<(ContentFrame Frame, int Op, IndirectReference Original)> ReplacedImages =>
        _swaps.SelectMany(f => f.Value.Select(o => (f.Key, o.Key, o.Value.Original)));

    public void Replace(ContentFrame frame, int op, string content)
    {
        if (!_edits.TryGetValue(frame, out var ops))
        {
            _edits[frame] = ops = [];
        }
        // A second edit of one operator follows these rules: identical text is ignored, a queued
        // delete stays, and a delete silently overrides a replacement. Two different non-empty
        // texts are a conflict, and only the first one is recorded.
        if (ops.TryGetValue(op, out var existing))
        {
            if (existing == content)
            {
                return;
            }
            if (existing.Length == 0)
            {
                return;   // a run delete is final
            }
            if (content.Length > 0)   // deleting later doesn't conflict
            {
                _conflict ??= $"op {op} in {frame}";
            }
        }
        ops[op] = content;
    }

    /// <summary>Every queued operator collapsed to nothing, across all frames — run deletes
    /// included.</summary>
    public IEnumerable<(ContentFrame Frame, int Op)> RemovedOps =>
        _edits.SelectMany(f => f.Value.Where(o => o.Value.Length == 0).Select(o => (f.Key, o.Key)));

    /// <summary>True when this frame's operator was queued for edit.</summary>
    public bool IsQueued(ContentFrame frame, int op) => _edits.TryGetValue(frame, out var ops) && ops.ContainsKey(op);

    /// <summary>True when this frame's operator was queued for deletion.</summary>
    private bool IsRemoved(ContentFrame frame, int op) =>
        _edits.TryGetValue(frame, out var ops) && ops.TryGetValue(op, out var o) && o.Length == 0;

    public void ReplaceXObject(
        ContentFrame frame,
        int op,
        string name,
        IndirectReference original,
        QPdfStream replacement,
        Affine? matrix = null)
    {
        if (!_swaps.TryGetValue(frame, out var ops))
        {
            _swaps[frame] = ops = [];
        }
        ops[op] = new ImageRedirect(name, original, replacement, matrix);
    }
    /// <summary>Returns <c>null</c> on success, else the reason.</summary>
    public string? Commit()
    {
        // With nothing queued, the page is left untouched.
        if (_edits.Count == 0 && _swaps.Count == 0)
        {
            return null;
        }

        if (_conflict is null)
        {
            foreach (var (frame, swaps) in _swaps)
            {
                foreach (var op in swaps.Keys)
                {
                    // A redirect and a non-empty replacement on the same operator conflict. A
                    // delete on that operator wins, because SpliceOps skips redirects of deleted
                    // operators.
                    if (_edits.GetValueOrDefault(frame)?.TryGetValue(op, out var old) == true &&
                        old.Length > 0)
                    {
                        _conflict ??= $"op {op} in {frame}";
                    }
                }
            }
        }
        if (_conflict is not null)
        {
            return "editConflict";
        }

        try
        {
            return CommitCore();
        }
        catch (Exception e) when (e is not OutOfMemoryException)
        {
            return $"writeFailed: {e.GetType().Name}: {e.Message}";
        }
    }

    private string? CommitCore()
    {
        // FormSwaps only descends into children in this set, so a queued frame is reached only
        // through frames that are also in it.
        var frames = _edits.Keys.Concat(_swaps.Keys).SelectMany(f => f.Path()).ToHashSet();
        if (frames.Any(EditedBy))
        {
            return "editConflict";
        }
        var bytes = PageBytes();
        // The page must be byte-identical to the bytes the frame was parsed from, because operator
        // indices only hold against those bytes.
        if (bytes is null || !bytes.AsSpan().SequenceEqual(_root.Bytes.Span))
        {
            return "contentBytesDiffer";
        }

        // This is a copy, so the clone redirects added by FormSwaps never enter _swaps or
        // ReplacedImages.
        var redirect = new Dictionary<int, ImageRedirect>(_swaps.GetValueOrDefault(_root) ?? []);
        if (FormSwaps(_root, frames, redirect) is { } nested)
        {
            return nested;
        }
        if (redirect.Count > 0)
        {
            if (SwapResources(_page.CopyResourcesForEdit(), _root, redirect) is { } r)
            {
                return r;
            }
        }
        if (SpliceOps(_root, redirect) is not { } composite)
        {
            return "operatorSequenceDiffers";
        }
        // The page always gets one new stream, even if its contents were an array.
        _page.SetContents(_doc.CreateStream(composite));
        return null;
    }

    private string? FormSwaps(ContentFrame frame, HashSet<ContentFrame> edited, Dictionary<int, ImageRedirect> redirect)
    {
        // The walk is depth-first: inner forms are cloned first, so their /Do redirects are
        // already in inner when this form is spliced.
        foreach (var child in frame.Children.Where(edited.Contains))
        {
            if (child.Form is not { } at || _doc.GetObject((int)at.ObjectNumber, at.Generation) is not QPdfStream stream)
            {
                return "formNotFound";
            }
            // The form stream must still hold the bytes its frame was parsed from.
            if (!stream.GetData().AsSpan().SequenceEqual(child.Bytes.Span))
            {
                return "formBytesDiffer";
            }
            var inner = new Dictionary<int, ImageRedirect>(_swaps.GetValueOrDefault(child) ?? []);
            if (FormSwaps(child, edited, inner) is { } r0)
            {
                return r0;
            }

            // The replacement must live in the form's own /Resources — inheriting those from
            // the page would silently change what the form draws, not just rename it.
            QPdfDict? forked = null;
            if (inner.Count > 0)
            {
                if (!stream.GetDict().TryGetValue("/Resources", out QPdfDict share))
                {
                    return "formResourcesInherited";
                }
                forked = share.Clone();
                if (SwapResources(forked, child, inner) is { } r)
                {
                    return r;
                }
            }
            if (SpliceOps(child, inner) is not { } composite)
            {
                return "operatorSequenceDiffers";
            }

            var cloned = stream.ShallowClone(composite);
            if (forked is not null)
            {
                cloned.GetDict().ReplaceKey("/Resources", forked);
            }
            // The parent's /Do is repointed at the clone under a fresh name, drawn without a
            // matrix.
            redirect[child.DoOp] = new ImageRedirect(child.Name, at, cloned);
            _clones.Add((child, cloned));
        }
        return null;
    }

    private string? SwapResources(QPdfDict res, ContentFrame frame, Dictionary<int, ImageRedirect> redirect)
    {
        if (!res.TryGetValue("/XObject", out QPdfDict xobj))
        {
            return "xobjectNameNotFound";
        }
        // The /XObject dictionary is cloned and put back before any key changes, so renames and
        // removals go to the fork.
        var fork = xobj.Clone();
        res.ReplaceKey("/XObject", fork);

        foreach (var (op, r) in redirect.Where(e => !IsRemoved(frame, e.Key)))
        {
            // The name must still be bound to the same object that was recorded when the redirect
            // was queued.
            if (!fork.TryGetValue("/" + r.Old, out QPdfStream bound) ||
                bound.GetId() != new QPdfObjectId((int)r.Original.ObjectNumber, r.Original.Generation))
            {
                return "xobjectNameNotFound";
            }
            // The fresh name is the old name's ASCII letters and digits plus the lowest unused
            // _rN. For example, "Im-1" gives "Im1_r1", or "Im1_r2" when that is taken. Each added
            // key pushes later redirects of the same name to the next N.
            var basis = new string([.. r.Old.Where(char.IsAsciiLetterOrDigit)]);
            var n = 1;
            while (fork.HasKey($"/{basis}_r{n}"))
            {
                n++;
            }
            // SpliceOps writes the /Do with this name. A deleted invocation never gets a name and
            // is skipped there too.
            r.New = $"{basis}_r{n}";
            fork.ReplaceKey("/" + r.New, r.Stream);
        }

        // The original entry goes only when no frame sharing these resources still invokes it
        // through an operator that is neither redirected nor deleted.
        foreach (var original in redirect.Values.Select(r => r.Old).Distinct())
        {
            // The original name stays while some frame sharing these resources still invokes it
            // and that invocation is not queued for deletion. In this frame, redirected operators
            // don't count as invocations.
            if (!frame.SharingResources().Any(f => f.Ops.Where((o, i) =>
                    ((object?)f != frame || !redirect.ContainsKey(i)) && !IsRemoved(f, i) &&
                    o is InvokeNamedXObject named && named.Name.Data == original).Any()))
            {
                fork.RemoveKey("/" + original);
            }
        }
        return null;
    }

    /// <summary>The page's content bytes; an array of streams is joined with newlines.
    /// <c>null</c> when the contents are neither a stream nor an array of streams.</summary>
    private byte[]? PageBytes()
    {
        switch (_page.Contents)
        {
            case null:
                // Absent contents compare as empty bytes.
                return [];
            case QPdfStream stream:
                return stream.GetData();
            case QPdfArray array:
            {
                var bytes = new List<byte>();
                for (var i = 0; i < array.Length; i++)
                {
                    if (array[i] is not QPdfStream part)
                    {
                        return null;
                    }
                    bytes.AddRange(part.GetData());
                    if (i < array.Length - 1)
                    {
                        // Streams are joined with one newline, so "q" and "Q" give "q\nQ". The
                        // comparison in CommitCore expects this joining.
                        bytes.Add((byte)'\n');
                    }
                }
                return bytes.ToArray();
            }
            default:
                return null;
        }
    }

    /// <summary>
    /// A form cannot be rewritten inside while its invoking /Do is also queued for a non-empty
    /// replacement. Deleting that /Do is allowed.
    /// </summary>
    private bool EditedBy(ContentFrame f) =>
        f.Parent is { } p && _edits.GetValueOrDefault(p)?.GetValueOrDefault(f.DoOp) is { Length: > 0 };

    /// <summary>Splices this frame's queued operator replacements and <c>/Do</c> redirects into
    /// its own content bytes.</summary>
    private byte[]? SpliceOps(ContentFrame frame, Dictionary<int, ImageRedirect> redirect)
    {
        var ops = new SortedDictionary<int, string>(_edits.GetValueOrDefault(frame) ?? []);
        foreach (var (op, r) in redirect)
        {
            if (IsRemoved(frame, op))
            {
                continue;
            }
            // With a known matrix the replacement is drawn under its own cm, wrapped in q/Q.
            var cm = r.Matrix is { } m
                ? string.Create(CultureInfo.InvariantCulture, $"q {Show(m.A)} {Show(m.B)} {Show(m.C)} {Show(m.D)} {Show(m.E)} {Show(m.F)} cm /{r.New} Do Q")
                : $"/{r.New} Do";
            ops[op] = cm;

            // Invariant culture and a format without exponent keep the output valid PDF numbers.
            // For example, 0.5 prints "0.5", 1E-12 prints "0", and 100 prints "100".
            static string Show(double v) => v.ToString("0.##########", CultureInfo.InvariantCulture);
        }
        return OperatorSpans.Splice(frame.Bytes, frame.Ops, ops);
    }

    /// <param name="Old">The resource name the <c>/Do</c> invokes.</param>
    /// <param name="Matrix">When set, the replacement is drawn under this matrix.</param>
    private sealed record ImageRedirect(
        string Old,
        IndirectReference Original,
        QPdfStream Stream,
        Affine? Matrix = null)
    {
        /// <summary>The fresh resource name the replacement is installed under.</summary>
        public string New { get; set; } = "";

        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Append("Clone");
            builder.Append(" { ");
            if (PrintMembers(builder))
            {
                builder.Append(' ');
            }
            builder.Append('}');
            return builder.ToString();
        }
    }
}
