namespace Lornetec.ComparisonData.Reporting;

using System.Collections.Generic;
using Lornetec.ComparisonData.Reporting.Model;

/// <summary>
/// Accumulates the markdown body of a cell. Container frames are opened and closed
/// as the token path advances from one token to the next: frames for containers that
/// left the path are closed, and frames for containers entering it are opened.
/// </summary>
internal sealed class RenderSink
{
    /// <summary>
    /// Per-row record of the column indexes whose cell content was inserted or deleted; a table
    /// compares these across its rows to decide whether a whole column changed.
    /// </summary>
    sealed class ColumnDeletionTracker
    {
        public HashSet<int> Insertion { get; } = new HashSet<int>();

        public HashSet<int> Deletion { get; } = new HashSet<int>();
    }

    /// <summary>
    /// One open container on the token path. OpenStart and OpenEnd bound the segments its opening
    /// markup occupies, so closing can remove an empty container whole or insert annotations right
    /// after the opening.
    /// </summary>
    sealed class Frame
    {
        public Frame(
            string key, ReportToken token, string kind,
            string separator, int openStart, int openEnd)
        {
            Key = key;
            Kind = kind;
            Span = token.GridSpan;
            Separator = separator;
            OpenStart = openStart;
            OpenEnd = openEnd;
            // Only rows collect cell changes and only tables collect the trackers of their closed
            // rows; every other kind leaves both null, which the lookups use to skip them.
            Columns = kind == "table-row" ? new ColumnDeletionTracker() : null;
            this.TableColumns = kind == "table"
                ? new List<ColumnDeletionTracker>()
                : null;
        }

        public string Key { get; }

        public string Kind { get; }

        public int? Span { get; }

        public string Separator { get; }

        public int OpenStart { get; }

        public int OpenEnd { get; }

        public bool SpanAnnotated { get; set; }

        public string LinkTarget { get; set; }

        public string BrokenNote { get; set; } = string.Empty;

        public ColumnDeletionTracker Columns { get; }

        public List<ColumnDeletionTracker> TableColumns { get; }
    }

    readonly RenderContext context;
    readonly List<string> segments = new List<string>();
    readonly List<Frame> frames = new List<Frame>();
    string paragraph;
    string pendingAnnotation;
    readonly List<string> deferred = new List<string>();

    public RenderSink(RenderContext context)
    {
        this.context = context;
    }

    /// <summary>
    /// Records a cell content change — an insertion or a deletion — in the given column
    /// of the nearest enclosing table row.
    /// </summary>
    public void NoteCellChange(int? columnIndex, bool isDeletion)
    {
        if (columnIndex == null)
        {
            return;
        }

        // Searches from the innermost frame outward, so a change lands in the nearest row even
        // when a link or field is open inside its cell. With no open row the change is dropped.
        for (var i = frames.Count - 1; i >= 0; i--)
        {
            var row = frames[i].Columns;
            if (row == null)
            {
                continue;
            }

            var set = isDeletion ? row.Deletion : row.Insertion;
            set.Add(columnIndex.Value);
            return;
        }
    }

    Frame NearestTableFrame()
    {
        for (var i = frames.Count - 1; i >= 0; i--)
        {
            if (frames[i].Kind != "table")
            {
                continue;
            }

            return frames[i];
        }

        return null;
    }

    void AppendTableAnnotation(Frame frame)
    {
        var trackers = frame.TableColumns;
        if (trackers == null)
        {
            return;
        }

        // Markers are inserted just after the table's opening marker and separator, so they read
        // at the top of the table rather than after its closing marker.
        var markers = CapturedColumnAnnotations(trackers);
        if (markers.Count == 0)
        {
            return;
        }

        var inserted = new List<string>();
        foreach (var marker in markers)
        {
            inserted.Add(marker);
            inserted.Add(frame.Separator);
        }

        // Inserting shifts later segment indexes; this runs only after the table frame has been
        // removed, so no open frame's OpenStart or OpenEnd still points past this table.
        this.segments.InsertRange(frame.OpenEnd, inserted);
    }

    static List<string> CapturedColumnAnnotations(List<ColumnDeletionTracker> trackers)
    {
        var changes = new List<string>();
        if (trackers.Count == 0)
        {
            return changes;
        }

        // An annotation is added only when every captured row agrees on a column, so a
        // partially changed column never reads as one change across whole rows.
        if (AllContain(trackers, true))
        {
            changes.Add("[column added]");
        }

        if (AllContain(trackers, false))
        {
            changes.Add("[column removed]");
        }

        return changes;
    }

    /// <summary>
    /// Returns true when at least one column in the first row's set appears in every row's set. For
    /// example, with rows {2}, {2,3} and {2} it is true through column 2; with {2} and {3} it is
    /// false.
    /// </summary>
    static bool AllContain(List<ColumnDeletionTracker> trackers, bool insertion)
    {
        // Only the first row's columns are candidates, since a column missing there cannot be
        // shared by all rows.
        foreach (var column in insertion ? trackers[0].Insertion : trackers[0].Deletion)
        {
            var all = true;
            foreach (var tracker in trackers)
            {
                all &= (insertion ? tracker.Insertion : tracker.Deletion).Contains(column);
            }

            if (all)
            {
                return true;
            }
        }

        return false;
    }
    /// <summary>True inside a table cell, where interior line breaks use a <c><br></c> tag.</summary>
    public bool InCell
    {
        get
        {
            // Links and fields are skipped, so text inside a link that sits in a cell still counts
            // as in the cell.
            var top = this.TopFrame();
            return top != null && top.Kind == "table-cell";
        }
    }

    /// <summary>True while a hyperlink is open.</summary>
    public bool InLinkText => HasFrame("link");

    /// <summary>True while a table of contents is open.</summary>
    public bool InToc => HasFrame("toc");

    bool HasFrame(string kind)
    {
        foreach (var frame in this.frames)
        {
            if (frame.Kind == kind)
            {
                return true;
            }
        }

        return false;
    }

    Frame InlineFrame()
    {
        for (var i = this.frames.Count - 1; i >= 0; i--)
        {
            if (IsInlineContainer(this.frames[i].Kind))
            {
                return this.frames[i];
            }
        }

        return null;
    }

    /// <summary>True while a link or field is open.</summary>
    public bool InInlineFrame => this.InlineFrame() != null;

    /// <summary>Replaces the target and broken-reference note of the nearest open link.</summary>
    public bool RebindLinkTarget(string target, string brokenNote)
    {
        var frame = this.InlineFrame();
        if (frame == null || frame.Kind != "link")
        {
            return false;
        }

        frame.LinkTarget = target;
        frame.BrokenNote = brokenNote;
        return true;
    }

    /// <summary>Replaces the opening marker of the nearest open field.</summary>
    public bool RebindFieldOpen(string openMarker)
    {
        var frame = this.InlineFrame();
        if (frame == null || frame.Kind != "field")
        {
            return false;
        }

        // Overwrites the single segment written at open time; this relies on a field's opening
        // marker always being one segment at OpenStart.
        this.segments[frame.OpenStart] = openMarker + " ";
        return true;
    }

    /// <summary>Marks the innermost open cell as carrying its own span annotation.</summary>
    public void MarkSpanAnnotated()
    {
        if (this.frames.Count == 0)
        {
            return;
        }

        var top = this.frames[this.frames.Count - 1];
        // Only the innermost frame is checked, so the call has no effect while a link or field is
        // open inside the cell.
        if (top != null && top.Kind == "table-cell")
        {
            top.SpanAnnotated = true;
        }
    }

    Frame TopFrame()
    {
        for (var i = this.frames.Count - 1; i >= 0; i--)
        {
            if (IsInlineContainer(this.frames[i].Kind))
            {
                continue;
            }

            return this.frames[i];
        }

        return null;
    }

    /// <summary>Keeps an annotation to be written at the next boundary, unless one is already pending.</summary>
    public void Annotate(string text)
    {
        // The first annotation wins; later ones are dropped until the pending one is written at a
        // boundary.
        if (this.pendingAnnotation == null)
        {
            this.pendingAnnotation = text;
        }
    }

    /// <summary>Appends text to the open context, guarding a parenthesis that would read as a marker.</summary>
    public void Append(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return;
        }

        // Adds a backslash when the previous segment and the new text together would form a
        // parenthesis that reads as markup, such as a link's "](".
        if (this.segments.Count > 0 && MarkerEscape.NeedsParenthesisGuard(this.segments[this.segments.Count - 1], text))
        {
            this.segments.Add("\\");
        }

        this.segments.Add(text);
    }

    /// <summary>Appends text on a line of its own.</summary>
    public void AppendLine(string text)
    {
        this.EnsureLineStart();
        this.segments.Add(text);
        this.segments.Add(this.LineBreak);
    }

    /// <summary>
    /// Closes open containers until the path's longest shared prefix stays open, then opens
    /// the frames the path enters.
    /// </summary>
    /// <param name="target">The token path of the token about to render; empty to close everything.</param>
    /// <param name="paragraph">The paragraph the token lies in; a change restarts the paragraph context.</param>
    public void Advance(IReadOnlyList<ReportToken> target, string paragraph)
    {
        // paragraphChanged needs a known previous paragraph, so the first paragraph does not
        // restart the context. A null paragraph always counts as a boundary but never changes the
        // stored paragraph.
        var paragraphChanged = paragraph != null && this.paragraph != null && paragraph != this.paragraph;
        var boundary = paragraph == null || paragraph != this.paragraph;

        this.Advance(target, boundary, paragraphChanged);

        if (paragraph != null)
        {
            this.paragraph = paragraph;
        }
    }

    void RestartParagraphContext()
    {
        var top = this.TopFrame();
        if (top == null)
        {
            this.EnsureBlankLine();
            return;
        }

        if (top.Kind == "table-cell")
        {
            this.EnsureCellLineBreak();
            return;
        }

        if (IsBlock(top.Kind))
        {
            this.EnsureLineStart();
        }
    }

    /// <summary>Closes frames that left the path and opens frames it enters.</summary>
    /// <param name="path">The token path of the token about to render.</param>
    /// <param name="boundary">Whether a pending annotation is written before the remaining frames close.</param>
    /// <param name="paragraphChanged">Whether the token starts a new paragraph.</param>
    void Advance(IReadOnlyList<ReportToken> path, bool boundary = false, bool paragraphChanged = false)
    {
        var shared = 0;
        // Frames match the path by key position by position; the first mismatch ends the shared
        // prefix, and every deeper frame closes even if its key reappears further down.
        while (shared < this.frames.Count
            && shared < path.Count
            && this.frames[shared].Key == this.context.FrameKey(path[shared]))
        {
            shared++;
        }

        // Links and fields that left the path close first.
        var index = this.frames.Count - 1;
        // Links and fields close before the pending annotation is written, so the annotation falls
        // outside their brackets but still inside the enclosing cell or row.
        while (index >= shared && IsInlineContainer(this.frames[index].Kind))
        {
            this.CloseFrame(index);
            index--;
        }

        if (boundary)
        {
            this.HealEndedWithoutClosing();
        }

        while (index >= shared)
        {
            this.CloseFrame(index);
            index--;
        }

        if (paragraphChanged)
        {
            // Deferred blocks go out only when no frames remain, which FlushDeferred checks
            // itself; the paragraph context restarts after them.
            this.FlushDeferred();
            this.RestartParagraphContext();
        }

        for (var i = shared; i < path.Count; i++)
        {
            this.OpenFrame(path[i]);
        }
    }

    void HealEndedWithoutClosing()
    {
        if (this.pendingAnnotation == null)
        {
            return;
        }

        this.segments.Add(this.pendingAnnotation);
        this.pendingAnnotation = null;
    }

    /// <summary>Closes every open container so a cell does not leak frames into the next.</summary>
    public void Flush()
    {
        this.Advance(AiRedlineTokenMarkers.EmptyContainerPath, boundary: true);
        this.FlushDeferred();
    }

    /// <summary>Returns the accumulated cell markdown.</summary>
    public string ToText()
    {
        return string.Concat(this.segments);
    }

    /// <summary>The markup a line break is written as in the open context.</summary>
    string LineBreak => this.frames.Count > 0 ? this.frames[this.frames.Count - 1].Separator : "\n";

    void EnsureBlankLine()
    {
        if (this.segments.Count == 0)
        {
            return;
        }

        // Adds only as many newlines as are missing: with one trailing newline a single "\n" is
        // appended, and with two or more none is.
        for (var i = this.TrailingNewlines(2); i < 2; i++)
        {
            this.segments.Add("\n");
        }
    }

    void EnsureCellLineBreak()
    {
        if (this.segments.Count > 0 && !AiRedlineTokenMarkers.EndsWithCellLineBreak(this.segments[this.segments.Count - 1]))
        {
            this.segments.Add("<br>");
        }
    }

    int TrailingNewlines(int max)
    {
        var count = 0;
        for (var i = this.segments.Count - 1; i >= 0; i--)
        {
            var segment = this.segments[i];
            for (var j = segment.Length - 1; j >= 0; j--)
            {
                // Counting stops at max or at the first other character, and it continues back
                // through earlier segments when a segment is all newlines.
                if (segment[j] != '\n' || count == max)
                {
                    return count;
                }

                count++;
            }
        }

        return count;
    }

    void EnsureLineStart()
    {
        if (this.segments.Count == 0)
        {
            return;
        }

        var token = this.LineBreak;
        // The break compared is the innermost frame's separator, which is "<br>" inside a cell
        // table, so a cell never receives a raw newline.
        if (!this.segments[this.segments.Count - 1].EndsWith(token, System.StringComparison.Ordinal))
        {
            this.segments.Add(token);
        }
    }

    /// <summary>
    /// Keeps a block that cannot render inside its surrounding cell (a nested table or
    /// table of contents) until no container remains open.
    /// </summary>
    public void DeferBlock(string block)
    {
        this.deferred.Add(block);
    }

    /// <summary>Writes out blocks deferred once no container remains open.</summary>
    void FlushDeferred()
    {
        if (this.deferred.Count == 0 || this.frames.Count > 0)
        {
            return;
        }

        this.EnsureLineStart();

        foreach (var block in this.deferred)
        {
            this.segments.Add(block);
            this.segments.Add("\n");
        }

        this.deferred.Clear();
        this.EnsureBlankLine();
    }

    static bool IsInlineContainer(string kind) => kind == "link"
        || kind == "field";

    static bool IsCell(string kind) => kind == "table-cell" || IsInlineContainer(kind);

    static string DisplayKind(ReportToken token)
    {
        if (AiRedlineTokenMarkers.IsTocContainer(token))
        {
            return "toc";
        }

        if (AiRedlineTokenMarkers.IsHyperlink(token))
        {
            return "link";
        }

        return AiRedlineTokenMarkers.IsFieldContainer(token) ? "field" : token.Kind;
    }

    static bool IsBlock(string kind) => kind == "table"
        || kind == "toc";

    static string OpenMarker(string kind) => kind == "table" ? "[table]" : "[TOC]";

    static string CloseMarker(string kind) => kind == "table" ? "[/table]" : "[/TOC]";

    /// <summary>
    /// Opens a container: a row starts with a pipe, a link and a field open inline, a table
    /// or table of contents opens as a block, and anything else opens with a space.
    /// </summary>
    void OpenFrame(ReportToken token)
    {
        var separator = this.LineBreak;
        var kind = DisplayKind(token);
        if (kind == "table-cell")
        {
            // Fills the cells skipped before this one when it is the row's first cell. For
            // example, column index 2 adds two " |" so the cell lands in the third column.
            this.AppendCellGridPadding(token.ColumnIndex);
        }
        // Recorded after padding, so removing an empty frame keeps the padding pipes.
        var openStart = this.segments.Count;

        string linkTarget = null;
        var brokenVisible = string.Empty;
        if (IsBlock(kind))
        {
            // A table or TOC inside a cell must stay on the cell's markdown line, so its lines are
            // separated by "<br>" instead of newlines.
            separator = this.InCell ? "<br>" : "\n";
            if (separator == "\n")
            {
                this.EnsureLineStart();
            }

            this.segments.Add(OpenMarker(kind));
            this.segments.Add(separator);
        }
        else if (kind == "link")
        {
            linkTarget = AiRedlineTokenMarkers.LinkTarget(token, this.InCell);
            brokenVisible = AiRedlineTokenMarkers.BrokenNote(token, this.context);
            this.segments.Add("[");
        }
        else if (kind == "field")
        {
            this.segments.Add(AiRedlineTokenMarkers.FieldOpen(token, this.context, this.InCell) + " ");
        }
        else
        {
            this.segments.Add(kind == "table-row" ? "|" : " ");
        }

        var frame = new Frame(
            this.context.FrameKey(token), token, kind, separator, openStart, this.segments.Count);
        frame.LinkTarget = linkTarget;
        frame.BrokenNote = brokenVisible;
        this.frames.Add(frame);
    }

    void AppendCellGridPadding(int? columnIndex)
    {
        if (this.frames.Count == 0)
        {
            return;
        }

        var row = this.frames[this.frames.Count - 1];
        if (row == null || row.Kind != "table-row" || this.segments.Count != row.OpenEnd)
        {
            return;
        }

        for (var i = 0; i < columnIndex.GetValueOrDefault(); i++)
        {
            this.segments.Add(" |");
        }
    }

    /// <summary>
    /// Closes the frame at the given depth. A row hands its column changes to the nearest
    /// table, a container other than a cell, link or field that holds nothing is removed
    /// whole, and every other container writes its closing form.
    /// </summary>
    void CloseFrame(int index)
    {
        var frame = this.frames[index];
        this.frames.RemoveAt(index);

        var columns = frame.Columns;
        if (columns != null)
        {
            // The row's tracker passes to the nearest table still open, which, since the row has
            // just been removed, is its own table.
            this.NearestTableFrame()?.TableColumns?.Add(columns);
        }

        // A table, row, TOC or other container with no content is removed with its opening markup;
        // cells, links and fields always close so the grid and link syntax stay whole.
        if (!IsCell(frame.Kind)
            && this.segments.Count == frame.OpenEnd)
        {
            this.segments.RemoveRange(frame.OpenStart, this.segments.Count - frame.OpenStart);
            return;
        }

        if (IsBlock(frame.Kind))
        {
            if (frame.Separator == "\n")
            {
                this.EnsureLineStart();
            }

            this.segments.Add(CloseMarker(frame.Kind));
            this.segments.Add(frame.Separator);
            if (frame.Kind == "table")
            {
                this.AppendTableAnnotation(frame);
            }

            // Closing a block may leave no frames open, so deferred blocks can now be written.
            this.FlushDeferred();
        }
        else if (frame.Kind == "link")
        {
            // A link without text gets placeholder text.
            if (this.segments.Count == frame.OpenEnd)
            {
                this.segments.Add("link");
            }

            this.segments.Add("](" + frame.LinkTarget + ")" + frame.BrokenNote);
        }
        else if (frame.Kind == "field")
        {
            // An empty field closes without the space, so the result does not hold a space between
            // its opening marker and "[/field]".
            this.segments.Add(this.segments.Count == frame.OpenEnd ? "[/field]" : " [/field]");
        }
        else if (frame.Kind == "table-row")
        {
            this.segments.Add(frame.Separator);
        }
        else
        {
            // A cell trims its empty lines, then adds its span annotation, its pipe and
            // the pipes of the further columns it spans.
            this.TrimTrailingEmpty(frame.OpenEnd);
            this.AppendCellMarkers(frame);
            this.segments.Add(" |");
            this.AppendSpanContinuations(frame.Span);
        }
    }

    /// <summary>Appends the span annotation of a cell that did not add its own.</summary>
    void AppendCellMarkers(Frame frame)
    {
        var span = AiRedlineTokenMarkers.EffectiveSpan(frame.Span);
        if (span != 1 && !frame.SpanAnnotated)
        {
            // The leading space is left out when the cell has no content, so the annotation sits
            // flush after the opening.
            this.segments.Add(this.segments.Count == frame.OpenEnd ? AiRedlineTokenMarkers.SpanAnnotation(span) : " " + AiRedlineTokenMarkers.SpanAnnotation(span));
        }

    }

    void AppendSpanContinuations(int? span)
    {
        var grid = AiRedlineTokenMarkers.EffectiveSpan(span);
        // A cell spanning three columns adds two more " |" after its own pipe so later cells line
        // up with the header.
        for (var i = 1; i < grid; i++)
        {
            this.segments.Add(" |");
        }
    }

    /// <summary>
    /// Trims empty segments from both ends of a cell's content, so the markers that follow
    /// sit flush against it.
    /// </summary>
    void TrimTrailingEmpty(int floor)
    {
        while (this.segments.Count > floor && IsEmptyLine(this.segments[this.segments.Count - 1]))
        {
            this.segments.RemoveAt(this.segments.Count - 1);
        }

        while (this.segments.Count > floor && IsEmptyLine(this.segments[floor]))
        {
            this.segments.RemoveAt(floor);
        }
    }

    /// <summary>
    /// A "&lt;br&gt;" or whitespace-only segment counts as empty; trimming removes them from the
    /// cell's edges only.
    /// </summary>
    static bool IsEmptyLine(string segment) => segment == "<br>" || segment.Trim().Length == 0;
}
