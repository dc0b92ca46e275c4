using System.Text;

using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Parsing;

/// <summary>
/// One open field in the OOXML field state machine, pushed by a <c>w:fldChar begin</c>
/// marker and popped by <c>w:fldChar end</c>. It accumulates the instruction text and
/// the result text of the field.
/// </summary>
internal sealed class FieldFrame
{
    public FieldFrame(RunProperties properties, string sourcePath)
    {
        Properties = properties;
        SourcePath = sourcePath;
    }

    public StringBuilder Instruction { get; } = new();

    /// <summary>
    /// Each segment points into Instruction by Start and Length, so Instruction should only be
    /// appended to while segments exist; inserting or removing text would leave their offsets on
    /// the wrong characters.
    /// </summary>
    public List<InstructionSegment> Segments { get; } = new();

    /// <summary>
    /// Kept apart from Instruction, so result text never shifts the offsets held in Segments.
    /// </summary>
    public StringBuilder Result { get; } = new();

    /// <summary>
    /// Run properties of the run that carried this field's <c>w:fldChar begin</c>
    /// marker.
    /// </summary>
    public RunProperties Properties { get; }

    /// <summary>
    /// Package path of the part this field belongs to.
    /// </summary>
    public string SourcePath { get; }

    /// <summary>
    /// True from the point the result region begins until this frame closes.
    /// </summary>
    public bool InResult { get; set; }

    public bool StartEmitted { get; set; }

    public bool InstructionHidden { get; set; }
    public RunProperties? InstructionProperties { get; set; }

    /// <summary>
    /// Init-only, like Flags and UnderSuppressedResult, so it is fixed when the frame is pushed and
    /// cannot change while the frame is open.
    /// </summary>
    public bool Embedded { get; init; }

    /// <summary>
    /// Flags parsed from this frame's instruction text.
    /// </summary>
    public FieldFlags Flags { get; init; }

    /// <summary>
    /// True when this frame's result text is dropped rather than written.
    /// </summary>
    public bool SuppressResult { get; set; }

    /// <summary>
    /// Whether this frame was pushed while its enclosing frame was already suppressing
    /// its result.
    /// </summary>
    public bool UnderSuppressedResult { get; init; }

    /// <summary>
    /// Whether a deferred value was set for this frame - <see cref="DeferredValue"/>
    /// may still be empty while this is true.
    /// </summary>
    public bool HasDeferredValue { get; set; }
    /// <summary>
    /// Starts empty rather than null, so an unset value and a value set to empty look alike here.
    /// </summary>
    public string DeferredValue { get; set; } = string.Empty;

    public string DeferredSuffix { get; set; } = string.Empty;

    public RunProperties? CapturedResultProperties { get; set; }

    public List<Inline>? PendingTail { get; set; }

    /// <summary>
    /// Text to write into this frame's result region when nothing else was emitted for it.
    /// </summary>
    public string EmptyResultFallback { get; set; } = string.Empty;
}

/// <summary>
/// One run's worth of instruction text, recorded as an offset into
/// <see cref="FieldFrame.Instruction"/>, together with its run properties, the paragraph
/// it belongs to and that paragraph's mark properties.
/// </summary>
internal readonly record struct InstructionSegment(
    int Start,
    int Length,
    RunProperties? Properties,
    int Paragraph,
    ParagraphProperties? ParagraphMark);
