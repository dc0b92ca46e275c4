using System.Text;
using Lornetec.Docx.Layout.Model;
using FieldChar = DocumentFormat.OpenXml.Wordprocessing.FieldChar;
using SimpleField = DocumentFormat.OpenXml.Wordprocessing.SimpleField;

namespace Lornetec.Docx.Layout.Parsing;

// Reconstructs complex (w:fldChar) and simple (w:fldSimple) fields from a run stream.
//
// A complex field is: w:fldChar begin | instrText runs | w:fldChar separate | result runs
// | w:fldChar end.  Each open field is a frame on a stack.  A field that begins inside another
// field's instruction is embedded: its evaluated result becomes an argument of the enclosing
// instruction.  A field whose value the resolver computes emits that value and suppresses its
// cached result runs; otherwise the result runs are emitted as ordinary inline content.
// owns the per-story field state: the frame stack, the property-propagation
// rules at field boundaries, and the embedded-field machinery
internal sealed class FieldReader
{
    private readonly Stack<FieldFrame> frames = new();
    private readonly DocumentProperties documentProperties;
    private readonly FieldValueResolver fieldValues;

    private readonly bool insideTocFieldResult;

    // Set when a field could not be computed but has a live fallback; cleared by NoteResultText.
    private bool deferUpdatedStoryFields;

    private int paragraphIndex;
    private ParagraphProperties? paragraphMarkProperties;

    public FieldReader(
        DocumentProperties? documentProperties = null,
        bool insideTocFieldResult = false,
        bool storyUpdatesFieldsOnLayout = false)
    {
        this.documentProperties = documentProperties ?? DocumentProperties.Empty;
        this.insideTocFieldResult = insideTocFieldResult;
        StoryUpdatesFieldsOnLayout = storyUpdatesFieldsOnLayout;
        fieldValues = new FieldValueResolver(this.documentProperties, storyUpdatesFieldsOnLayout);
    }

    internal bool StoryUpdatesFieldsOnLayout { get; }

    /// <summary>
    /// The child reader inherits TOC context from every open frame and from its own instruction.
    /// This lets result content parsed inside it know it sits in a TOC.
    /// </summary>
    internal static FieldReader ForSimpleFieldResult(FieldReader parent, SimpleField simpleField) =>
        new(parent.DocumentProperties,
            parent.IsInsideTocFieldResult() || IsTocInstruction(simpleField.Instruction?.Value),
            parent.StoryUpdatesFieldsOnLayout);

    internal DocumentProperties DocumentProperties => documentProperties;

    public bool IsInInstruction => frames.TryPeek(out var top) && !top.InResult;

    public void BeginParagraph(ParagraphProperties properties)
    {
        // Segments record this index, so branch slicing can tell which runs crossed a paragraph
        // mark.
        paragraphIndex++;
        paragraphMarkProperties = properties;
    }

    public bool HasOpenField => frames.Count > 0;

    // A suppressed result still lies inside its field's code.
    public bool IsInsideFieldCode()
    {
        // Enumeration runs from the innermost frame outward. Any frame in its instruction, or in a
        // suppressed or inert result, hides the content.
        foreach (var frame in frames)
        {
            if (!frame.InResult || frame.SuppressResult || frame.UnderSuppressedResult)
            {
                return true;
            }
        }

        return false;
    }

    public void ReportUnclosedFields(List<Diagnostic> diagnostics, string? sourcePath)
    {
        foreach (var frame in frames)
        {
            var instruction = frame.Instruction.ToString().Trim();
            diagnostics.Add(new Diagnostic(
                "field-unbalanced-begin",
                DiagnosticSeverity.Warning,
                instruction.Length > 0
                    ? $"Field '{instruction}' has a w:fldChar begin with no matching end; content after it in this story was suppressed."
                    : "A w:fldChar begin has no matching end; content after it in this story was suppressed.",
                sourcePath));
        }
    }

    public bool IsInsideTocFieldResult()
    {
        if (insideTocFieldResult)
        {
            return true;
        }

        foreach (var frame in frames)
        {
            if (frame.InResult && IsTocInstruction(frame.Instruction.ToString()))
            {
                return true;
            }
        }

        return false;
    }

    private static bool IsTocInstruction(string? instruction) =>
        FieldInstructionParser.Tokenize(instruction ?? string.Empty).FirstOrDefault()?.ToUpperInvariant() == "TOC";

    public void HandleFieldChar(
        FieldChar fieldChar,
        RunProperties properties,
        string? sourcePath,
        List<Inline> output)
    {
        switch (OoxmlToken.RawText(fieldChar.FieldCharType))
        {
            case "begin":
                // A begin is embedded when it opens inside another field's instruction (nested
                // field code).  An inner field *result* nests too but is a real field.
                var parent = frames.TryPeek(out var parentFrame);
                // A begin is embedded only when the parent frame is still in its instruction. A
                // field opening inside a parent's result is a real field and emits its own start
                // and end.
                var embedded = parent && !parentFrame.InResult;

                // Under a suppressed result a child begin is inert, and so are its descendants.
                var underSuppressed = parent &&
                    (parentFrame.InResult && parentFrame.SuppressResult
                     || parentFrame.UnderSuppressedResult);
                frames.Push(new FieldFrame(properties, sourcePath)
                {
                    Embedded = embedded,
                    UnderSuppressedResult = underSuppressed,
                    Flags = new FieldFlags(
                        OoxmlToken.OnOff(fieldChar.FieldLock) ?? false,
                        OoxmlToken.OnOff(fieldChar.Dirty) ?? false),
                });
                break;
            case "separate":
                if (frames.TryPeek(out var frame))
                {
                    // Embedded and inert fields never emit a start marker. Their value only feeds
                    // the enclosing instruction, or it is discarded.
                    if (!frame.Embedded && !frame.UnderSuppressedResult)
                    {
                        EmitStart(frame, output);
                        // The instruction is complete at the separate, so the value is resolved
                        // here, before any result runs arrive. deferredValue is true because the
                        // cached result has not been read yet.
                        ResolveResult(frame, output, deferredValue: true);
                    }

                    // This is set after resolving, so IsInInstruction stays true during
                    // ResolveResult and turns false for the result runs that follow.
                    frame.InResult = true;
                }

                break;
            case "end":
                // An end with no open begin is ignored. It emits no end marker, which keeps start
                // and end markers balanced.
                if (!frames.TryPop(out var closed))
                {
                    break;
                }

                if (closed.Embedded)
                {
                    // The nested field contributes its evaluated result as an argument of the
                    // enclosing instruction.
                    if (frames.TryPeek(out var enclosing))
                    {
                        // The nested value is appended to the parent's instruction text. It is
                        // evaluated against the nested field's accumulated Result text. If the
                        // instruction runs carried no formatting, it falls back to the begin run's
                        // properties.
                        EmbedFieldResult(enclosing, NestedInstructionText(closed), closed.InstructionProperties ?? closed.Properties);
                    }

                    break;
                }

                if (closed.UnderSuppressedResult)
                {
                    // Inside an un-rendered field's result: closes quietly, emitting nothing.
                    break;
                }

                // A field without a separate is started and resolved at its end.
                if (!closed.StartEmitted)
                {
                    EmitStart(closed, output);
                    ResolveResult(closed, output, deferredValue: false);
                }
                else if (closed.EmptyResultFallback.Length > 0)
                {
                    // The value could not be computed and no result text arrived: emit the
                    // live fallback.
                    AppendTextRun(closed, output, closed.EmptyResultFallback, "docProperty");
                }

                // Runs held back after a paragraph-spanning value are emitted at the field's end.
                var tail = closed.PendingTail;
                if (tail is not null)
                {
                    output.AddRange(tail);
                    closed.PendingTail = null;
                }

                // Order matters here: held-back branch runs come first, then the MERGEFORMAT
                // value, then the end marker. All of them must land inside the field.
                EmitDeferred(closed, output);
                output.Add(new FieldEndModel { SourcePath = sourcePath });
                break;
        }
    }

    // Evaluates a nested field at its close, against its cached result, for embedding in the
    // enclosing instruction.
    private string NestedInstructionText(FieldFrame closed) =>
        fieldValues.EvaluateNestedField(closed.Instruction.ToString(), () => closed.Result.ToString());

    private void ResolveResult(FieldFrame frame, List<Inline> output, bool deferredValue)
    {
        var instructionText = frame.Instruction.ToString();
        var value = fieldValues.Resolve(instructionText, () => new CachedFieldResult(string.Empty, deferredValue), frame.Flags);
        if (!value.Computed)
        {
            frame.EmptyResultFallback = value.LiveFallback;
            // The flag is raised only for a non-empty fallback. NoteResultText then has something
            // to clear when real result text shows up.
            deferUpdatedStoryFields |= value.LiveFallback.Length > 0;
            return;
        }

        // A computed value replaces the cached result. ShouldEmitResultContent and
        // IsInsideFieldCode rely on this flag to drop the result runs that follow.
        frame.SuppressResult = true;
        AppendTextRun(frame, output, value.Text, value.Suffix, value.BranchStart, value.BranchEnd);
    }

    private void AppendTextRun(FieldFrame frame, List<Inline> output, string text, string suffix,
        int branchStart = -1, int branchEnd = -1)
    {
        // With \* MERGEFORMAT the value is held back and emitted at the field's end, with the
        // formatting of its result runs.
        if (FieldInstructionParser.HasMergeFormat(frame.Instruction.ToString()))
        {
            frame.HasDeferredValue = true;
            frame.DeferredValue = text;
            frame.DeferredSuffix = suffix;

            return;
        }

        // A value that selects a range of the instruction is emitted from the instruction's own runs.
        if (branchStart >= 0 && AppendBranchedTextRuns(frame, output, branchStart, branchEnd, suffix))
        {
            return;
        }

        if (text.Length > 0)
        {
            var properties = frame.InstructionProperties ?? frame.Properties;
            if (frame.InstructionHidden)
            {
                properties = properties with { Vanish = true };
            }

            output.Add(new TextRun(text, properties) { SourcePath = frame.SourcePath + "/" + suffix });
        }
    }

    private bool AppendBranchedTextRuns(FieldFrame frame, List<Inline> output, int branchStart, int branchEnd, string suffix)
    {
        // With no captured segments, or an empty or inverted range, the caller falls back to plain
        // text.
        if (frame.Segments.Count == 0 || branchEnd <= branchStart)
        {
            return false;
        }

        // Slices the selected range out of the captured instruction runs, keeping each run's
        // formatting and breaking the paragraph where consecutive runs came from different
        // paragraphs.
        var instruction = frame.Instruction.ToString();
        var fallbackProperties = frame.InstructionProperties ?? frame.Properties;
        var index = 0;
        InstructionSegment? lastRun = null;
        var deferredTail = new List<Inline>();
        foreach (var segment in frame.Segments)
        {
            // Each segment is clipped to the branch. For example, a segment at 10 with length 5
            // and a branch from 12 to 20 yields the slice from 12 to 15. Segments outside the
            // branch are skipped.
            var segmentStart = Math.Max(segment.Start, branchStart);
            var segmentEnd = Math.Min(segment.Start + segment.Length, branchEnd);
            if (segmentStart >= segmentEnd)
            {
                continue;
            }

            // A paragraph break is inserted only when the previous run recorded paragraph mark
            // properties. Otherwise runs from different paragraphs are joined.
            if (lastRun is { } previous &&
                previous.Paragraph != segment.Paragraph &&
                previous.ParagraphMark is { } markProperties)
            {
                // Runs gathered so far are flushed before the break, so they stay in the paragraph
                // they came from.
                output.AddRange(deferredTail);
                deferredTail = [];
                output.Add(new FieldParagraphBreak(markProperties)
                {
                    SourcePath = $"{frame.SourcePath}/{suffix}/mark[{index}]",
                });
            }

            // Offsets index the raw instruction, so the wrapping markers and escapes are removed
            // only after slicing.
            var slice = DecodePrivateUseCharacters(instruction.AsSpan(segmentStart, segmentEnd - segmentStart));
            if (slice.Length > 0)
            {
                var properties = segment.Properties ??
                    (frame.InstructionHidden
                        ? fallbackProperties with { Vanish = true, }
                        : fallbackProperties);
                deferredTail.Add(new TextRun(slice, properties)
                {
                    SourcePath = $"{frame.SourcePath}/{suffix}[{index++}]",
                });
            }

            lastRun = segment;
        }

        if (lastRun is not { } final)
        {
            return false;
        }

        // If the branch ends in a different paragraph than its last run, that paragraph is closed
        // now. Otherwise the runs are held in PendingTail and emitted at the field's end, after
        // any remaining result content.
        if (final.Paragraph != ResultParagraphIndexAt(frame, branchEnd) &&
            final.ParagraphMark is { } finalMarkProperties)
        {
            output.AddRange(deferredTail);
            output.Add(new FieldParagraphBreak(finalMarkProperties)
            {
                SourcePath = $"{frame.SourcePath}/{suffix}/mark[{index}]",
            });
        }
        else
        {
            frame.PendingTail = deferredTail;
        }

        return true;
    }

    private int ResultParagraphIndexAt(FieldFrame frame, int position)
    {
        foreach (var segment in frame.Segments)
        {
            if (position >= segment.Start && position < segment.Start + segment.Length)
            {
                return segment.Paragraph;
            }
        }

        // A position past every segment is treated as belonging to the current paragraph.
        return paragraphIndex;
    }

    // Drops the \u0001 and \u0002 markers and unescapes \" and \\.
    private static string DecodePrivateUseCharacters(ReadOnlySpan<char> text)
    {
        var sb = new StringBuilder(text.Length);
        for (var i = 0; i < text.Length; i++)
        {
            var ch = text[i];
            if (ch is '\u0001' or '\u0002')
            {
                continue;
            }

            // A backslash is unescaped only before a quote or another backslash. For example, a\"b
            // becomes a"b and a\\b becomes a\b, while \x stays as \x. A trailing lone backslash is
            // kept.
            if (ch == '\\' && i + 1 < text.Length && text[i + 1] is '"' or '\\')
            {
                sb.Append(text[i + 1]);
                i++;
                continue;
            }

            sb.Append(ch);
        }

        return sb.ToString();
    }

    // Appends a nested field's result to the enclosing instruction frame as a wrapped argument.
    private void EmbedFieldResult(FieldFrame parent, string result, RunProperties properties)
    {
        var text = FieldInstructionParser.WrapEmbeddedArgument(result);
        // The segment offset is taken before appending, so it points at the start of the wrapped
        // argument.
        parent.Segments.Add(new InstructionSegment(parent.Instruction.Length, text.Length, properties, paragraphIndex, paragraphMarkProperties));
        parent.Instruction.Append(text);
    }

    // Result text arrived: the pending empty-result fallbacks of the open fields are dropped.
    public void NoteResultText()
    {
        if (!deferUpdatedStoryFields)
        {
            return;
        }

        foreach (var frame in frames)
        {
            frame.EmptyResultFallback = string.Empty;
        }

        deferUpdatedStoryFields = false;
    }

    private static void EmitDeferred(FieldFrame frame, List<Inline> output)
    {
        if (!frame.HasDeferredValue)
        {
            return;
        }

        frame.HasDeferredValue = false;
        if (frame.DeferredValue.Length == 0)
        {
            return;
        }

        var runProperties = frame.CapturedResultProperties ?? frame.InstructionProperties ?? frame.Properties;
        output.Add(new TextRun(frame.DeferredValue, runProperties) { SourcePath = frame.SourcePath + "/" + frame.DeferredSuffix });
    }

    // Records the formatting of the first result run of a field whose value is deferred.
    public void CaptureDeferredResultProperties(RunProperties properties)
    {
        // Stack enumeration goes from the top down, so the innermost deferred frame takes the
        // properties. Only the first result run counts, because later runs see the property
        // already set.
        foreach (var frame in frames)
        {
            if (frame.InResult && frame.HasDeferredValue && frame.CapturedResultProperties is null)
            {
                frame.CapturedResultProperties = properties;

                break;
            }
        }
    }

    // Returns true when the text belongs to an open field, as instruction or result (consumed).
    public bool ConsumeInstructionText(string text, bool runHidden = false, RunProperties? runProperties = null)
    {
        if (!frames.TryPeek(out var frame))
        {
            return false;
        }

        if (frame.InResult)
        {
            // Result text is kept even when suppressed. An embedded field is evaluated against it
            // at its end.
            frame.Result.Append(text);

            return true;
        }

        frame.Segments.Add(new InstructionSegment(frame.Instruction.Length, text.Length, runProperties, paragraphIndex, paragraphMarkProperties));
        frame.Instruction.Append(text);
        // Only the first instruction run's formatting is kept as the field's instruction
        // formatting. Per-run formatting lives in Segments.
        frame.InstructionProperties ??= runProperties;
        if (runHidden)
        {
            // A single hidden run marks the whole instruction as hidden. The flag is never
            // cleared.
            frame.InstructionHidden = true;
        }

        return true;
    }

    public bool ShouldEmitResultContent() =>
        !frames.TryPeek(out var frame) || (frame.InResult && !frame.SuppressResult && !frame.UnderSuppressedResult);

    // True while inside the result of a field whose instruction is hidden and has no MERGEFORMAT.
    public bool CurrentResultHiddenByFieldCode()
    {
        foreach (var frame in frames)
        {
            if (frame.InResult && frame.InstructionHidden && !FieldInstructionParser.HasMergeFormat(frame.Instruction.ToString()))
            {
                return true;
            }
        }

        return false;
    }

    public void HandleSimpleField(
        SimpleField simpleField,
        RunProperties properties,
        string sourcePath,
        List<Inline> output,
        Func<SimpleField, List<Inline>> parseResult)
    {
        // Inside a suppressed or inert result, a simple field is dropped entirely. It is embedded
        // only when the top frame is in its instruction.
        if (!ShouldEmitResultContent())
        {
            // w:fldSimple nested inside another field's instruction: its value is embedded as
            // an argument of the enclosing instruction.
            var innerInstruction = simpleField.Instruction?.Value ?? string.Empty;
            if (IsInInstruction && frames.TryPeek(out var enclosing))
            {
                EmbedFieldResult(enclosing, fieldValues.SimpleFieldValue(simpleField, innerInstruction), properties);

                // A hidden simple field hides the enclosing instruction, just as a hidden
                // instruction run does.
                if (properties.Vanish)
                {
                    enclosing.InstructionHidden = true;
                }
            }

            return;
        }

        var instruction = simpleField.Instruction?.Value ?? string.Empty;
        output.Add(new FieldStartModel(FieldInstructionParser.Classify(instruction), instruction, properties)
        {
            SourcePath = sourcePath + "/start",
        });

        var value = fieldValues.ResolveSimpleField(simpleField, instruction);
        if (value.Computed)
        {
            if (value.Text.Length > 0)
            {
                output.Add(new TextRun(value.Text, properties) { SourcePath = sourcePath + "/" + value.Suffix });
            }
        }
        else
        {
            // An uncomputed simple field keeps its cached result, which the caller parses.
            output.AddRange(parseResult(simpleField));
        }

        output.Add(new FieldEndModel { SourcePath = sourcePath + "/end" });
    }

    private static void EmitStart(FieldFrame frame, List<Inline> output)
    {
        // EmitStart is idempotent. The separate and end paths can both reach it, but each field
        // gets only one start marker.
        if (frame.StartEmitted)
        {
            return;
        }

        var instruction = frame.Instruction.ToString();
        output.Add(new FieldStartModel(FieldInstructionParser.Classify(instruction), instruction, frame.Properties)
        {
            SourcePath = frame.SourcePath,
            InstructionProperties = frame.InstructionProperties,
        });
        frame.StartEmitted = true;
    }
}
