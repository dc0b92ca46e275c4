using Lornetec.Docx.Layout.Engine;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Parsing;

/// <summary>
/// Numbers the footnote or endnote references of the body in reading order (§17.11): each
/// non-custom reference takes the next number, starting at the note properties' start value and
/// restarting per section when the notes restart each section; a section's own number format
/// wins over the document's. The note's own reference marks inside its content take the same
/// number. References to notes that have no content are reported.
/// </summary>
internal static class NoteNumberer
{
    internal sealed record Result(
        IReadOnlyList<SectionModel> Sections,
        IReadOnlyDictionary<int, NoteModel> Notes,
        IReadOnlyList<int> OrderedIds);

    public static Result Number(
        IReadOnlyList<SectionModel> sections,
        IReadOnlyDictionary<int, NoteModel> notes,
        NoteProperties properties,
        IReadOnlyList<NumberFormat?> sectionFormats,
        List<Diagnostic> diagnostics,
        bool isEndnote,
        string missingContentCode)
    {
        var state = new State(isEndnote, properties.NumberStart);
        var numbered = new List<SectionModel>(sections.Count);
        for (int i = 0; i < sections.Count; i++)
        {
            if (i > 0 && properties.Restart == NoteRestart.EachSection)
            {
                state.Next = properties.NumberStart;
            }

            state.Format = (i < sectionFormats.Count ? sectionFormats[i] : null) ?? properties.NumberFormat;
            var blocks = FrameRewrite.List(sections[i].Blocks, block => Rewrite(block, state));
            numbered.Add(ReferenceEquals(blocks, sections[i].Blocks) ? sections[i] : sections[i] with { Blocks = blocks });
        }

        // Each referenced note's own marks show the number (and custom-mark state) of its first
        // reference.
        var numberedNotes = new Dictionary<int, NoteModel>(notes.Count);
        foreach (var (id, note) in notes)
        {
            if (state.Assigned.TryGetValue(id, out var reference))
            {
                var markState = new State(isEndnote, 0) { Marks = (id, reference) };
                var blocks = FrameRewrite.List(note.Blocks, block => Rewrite(block, markState));
                numberedNotes[id] = ReferenceEquals(blocks, note.Blocks) ? note : note with { Blocks = blocks };
            }
            else
            {
                numberedNotes[id] = note;
            }
        }

        foreach (var id in state.Order)
        {
            if (!notes.ContainsKey(id))
            {
                diagnostics.Add(new Diagnostic(
                    missingContentCode,
                    DiagnosticSeverity.Warning,
                    $"A {(isEndnote ? "endnote" : "footnote")} reference names note {id}, which has no content; the reference shows its number only.",
                    state.Paths.GetValueOrDefault(id, string.Empty)));
            }
        }

        return new Result(numbered, numberedNotes, state.Order);
    }

    private sealed class State(bool isEndnote, int start)
    {
        public bool IsEndnote { get; } = isEndnote;
        public int Next { get; set; } = start;
        public NumberFormat Format { get; set; }
        public Dictionary<int, NoteReferenceModel> Assigned { get; } = [];
        public Dictionary<int, string> Paths { get; } = [];
        public List<int> Order { get; } = [];
        /// <summary>Set while numbering a note's own content: its id and its numbered reference.</summary>
        public (int Id, NoteReferenceModel Reference)? Marks { get; init; }
    }

    private static DocumentBlock Rewrite(DocumentBlock block, State state) => block switch
    {
        ParagraphModel paragraph => Rewrite(paragraph, state),
        TableModel table => Rewrite(table, state),
        _ => block,
    };

    private static ParagraphModel Rewrite(ParagraphModel paragraph, State state)
    {
        var inlines = FrameRewrite.List(paragraph.Inlines, inline => inline is NoteReferenceModel reference
            ? Rewrite(reference, state)
            : inline);
        return ReferenceEquals(inlines, paragraph.Inlines) ? paragraph : paragraph with { Inlines = inlines };
    }

    private static TableModel Rewrite(TableModel table, State state)
    {
        var rows = FrameRewrite.List(table.Rows, row =>
        {
            var cells = FrameRewrite.List(row.Cells, cell =>
            {
                var blocks = FrameRewrite.List(cell.Blocks, nested => Rewrite(nested, state));
                return ReferenceEquals(blocks, cell.Blocks) ? cell : cell with { Blocks = blocks };
            });
            return ReferenceEquals(cells, row.Cells) ? row : row with { Cells = cells };
        });
        return ReferenceEquals(rows, table.Rows) ? table : table with { Rows = rows };
    }

    private static Inline Rewrite(NoteReferenceModel reference, State state)
    {
        if (reference.IsEndnote != state.IsEndnote)
        {
            return reference;
        }

        if (state.Marks is { } marks)
        {
            // Inside a note, only its own marks are renumbered.
            return reference.Id == marks.Id
                ? reference with { Number = marks.Reference.Number, Format = marks.Reference.Format, CustomMark = marks.Reference.CustomMark }
                : reference;
        }

        if (!state.Paths.ContainsKey(reference.Id))
        {
            state.Order.Add(reference.Id);
            state.Paths[reference.Id] = reference.SourcePath;
        }

        // A custom mark shows the author's symbol and takes no number.
        if (reference.CustomMark)
        {
            var custom = reference with { Format = state.Format };
            state.Assigned.TryAdd(reference.Id, custom);
            return custom;
        }

        var numbered = reference with { Number = state.Next++, Format = state.Format };
        state.Assigned.TryAdd(reference.Id, numbered);
        return numbered;
    }
}
