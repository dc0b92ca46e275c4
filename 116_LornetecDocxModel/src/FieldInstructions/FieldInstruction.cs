/*
 * Parsed field instructions form a closed set of nested sealed records under one abstract record,
 * so callers can switch on the record type to handle each field code. There are three shapes: None
 * and UnknownInstruction for blank or unrecognised text, a few codes whose target is held apart
 * from their switch text, and a long run of codes that hold one Arguments string each. Being
 * records, two instructions of the same code compare equal when all their strings are equal.
 */
namespace Lornetec.Docx.Model.FieldInstructions;

/// <summary>
/// A parsed field instruction (the text of w:instrText or w:fldSimple/@w:instr); there is one
/// nested record per field code, built by <see cref="FieldInstructionFactory.ParseInstruction"/>.
/// Codes the factory dissects further keep their target and switches; every other code keeps
/// its arguments as written.
/// </summary>
public abstract record FieldInstruction
{
    /// <summary>
    /// An empty or blank instruction.
    /// </summary>
    public sealed record None : FieldInstruction;

    /// <summary>
    /// An instruction whose code is not recognised; the whole original instruction is kept.
    /// </summary>
    public sealed record UnknownInstruction(string Instruction) : FieldInstruction;

    /// <summary>
    /// HYPERLINK: an internal hyperlink (\l switch) targets a bookmark location, an external one
    /// a URI.
    /// </summary>
    public sealed record Hyperlink(string Target, FieldHyperlinkType Type, string Switches) : FieldInstruction;

    /// <summary>
    /// INCLUDEPICTURE, with the picture's target held apart from its switches; unlike Hyperlink it
    /// has no link type, so internal and external targets are not told apart here.
    /// </summary>
    public sealed record IncludePicture(string Target, string Switches) : FieldInstruction;

    /// <summary>
    /// PAGEREF, whose target names the bookmark whose page number the field shows; the switches
    /// stay together in one string.
    /// </summary>
    public sealed record PageRef(string Target, string Switches) : FieldInstruction;

    /// <summary>
    /// REF has the same two strings as PageRef, so only the record type, not its members, tells a
    /// REF from a PAGEREF.
    /// </summary>
    public sealed record Ref(string Target, string Switches) : FieldInstruction;

    // Codes kept with their unparsed arguments.

    public sealed record AddressBlock(string Arguments) : FieldInstruction;

    /// <summary>
    /// From here on each record holds one Arguments string. Record equality compares strings
    /// ordinally, so argument text that differs only in case or spacing makes the instructions
    /// unequal.
    /// </summary>
    public sealed record Advance(string Arguments) : FieldInstruction;

    public sealed record Ask(string Arguments) : FieldInstruction;

    public sealed record Author(string Arguments) : FieldInstruction;

    public sealed record AutoNum(string Arguments) : FieldInstruction;

    public sealed record AutoNumLgl(string Arguments) : FieldInstruction;

    public sealed record AutoNumOut(string Arguments) : FieldInstruction;

    public sealed record AutoText(string Arguments) : FieldInstruction;

    public sealed record AutoTextList(string Arguments) : FieldInstruction;

    public sealed record Barcode(string Arguments) : FieldInstruction;

    public sealed record Bibliography(string Arguments) : FieldInstruction;

    public sealed record BidiOutline(string Arguments) : FieldInstruction;

    public sealed record Citation(string Arguments) : FieldInstruction;

    public sealed record Comments(string Arguments) : FieldInstruction;

    public sealed record Compare(string Arguments) : FieldInstruction;

    public sealed record CreateDate(string Arguments) : FieldInstruction;

    public sealed record Database(string Arguments) : FieldInstruction;

    public sealed record Date(string Arguments) : FieldInstruction;

    public sealed record DocProperty(string Arguments) : FieldInstruction;

    public sealed record DocVariable(string Arguments) : FieldInstruction;

    public sealed record EditTime(string Arguments) : FieldInstruction;

    public sealed record Eq(string Arguments) : FieldInstruction;

    public sealed record Filename(string Arguments) : FieldInstruction;

    public sealed record Filesize(string Arguments) : FieldInstruction;

    public sealed record FillIn(string Arguments) : FieldInstruction;

    public sealed record FormCheckbox(string Arguments) : FieldInstruction;

    public sealed record FormDropDown(string Arguments) : FieldInstruction;

    public sealed record FormText(string Arguments) : FieldInstruction;

    public sealed record GoToButton(string Arguments) : FieldInstruction;

    public sealed record GreetingLine(string Arguments) : FieldInstruction;

    /// <summary>
    /// IF keeps its comparison and both result texts inside Arguments, so code that wants to
    /// evaluate the condition has to split that string itself.
    /// </summary>
    public sealed record If(string Arguments) : FieldInstruction;

    public sealed record IncludeText(string Arguments) : FieldInstruction;

    public sealed record Index(string Arguments) : FieldInstruction;

    public sealed record Info(string Arguments) : FieldInstruction;

    public sealed record Keywords(string Arguments) : FieldInstruction;

    public sealed record LastSavedBy(string Arguments) : FieldInstruction;

    public sealed record Link(string Arguments) : FieldInstruction;

    public sealed record ListNum(string Arguments) : FieldInstruction;

    public sealed record MacroButton(string Arguments) : FieldInstruction;

    /// <summary>
    /// MERGEFIELD keeps the merge field name and any switches together in Arguments; nothing here
    /// separates the name from its formatting switches.
    /// </summary>
    public sealed record MergeField(string Arguments) : FieldInstruction;

    public sealed record MergeRec(string Arguments) : FieldInstruction;

    public sealed record MergeSeq(string Arguments) : FieldInstruction;

    public sealed record Next(string Arguments) : FieldInstruction;

    public sealed record NextIf(string Arguments) : FieldInstruction;

    public sealed record NoteRef(string Arguments) : FieldInstruction;

    public sealed record NumChars(string Arguments) : FieldInstruction;

    public sealed record NumPages(string Arguments) : FieldInstruction;

    public sealed record NumWords(string Arguments) : FieldInstruction;

    public sealed record Page(string Arguments) : FieldInstruction;

    public sealed record Print(string Arguments) : FieldInstruction;

    public sealed record PrintDate(string Arguments) : FieldInstruction;

    public sealed record Quote(string Arguments) : FieldInstruction;

    public sealed record Rd(string Arguments) : FieldInstruction;

    public sealed record RevNum(string Arguments) : FieldInstruction;

    public sealed record SaveDate(string Arguments) : FieldInstruction;

    public sealed record Section(string Arguments) : FieldInstruction;

    public sealed record SectionPages(string Arguments) : FieldInstruction;

    /// <summary>
    /// SEQ keeps its sequence identifier and switches together in Arguments, so telling two
    /// sequences apart means reading that string.
    /// </summary>
    public sealed record Seq(string Arguments) : FieldInstruction;

    public sealed record Set(string Arguments) : FieldInstruction;

    public sealed record SkipIf(string Arguments) : FieldInstruction;

    public sealed record StyleRef(string Arguments) : FieldInstruction;

    public sealed record Subject(string Arguments) : FieldInstruction;

    public sealed record Symbol(string Arguments) : FieldInstruction;

    public sealed record Ta(string Arguments) : FieldInstruction;

    public sealed record Tc(string Arguments) : FieldInstruction;

    public sealed record Template(string Arguments) : FieldInstruction;

    public sealed record Time(string Arguments) : FieldInstruction;

    public sealed record Title(string Arguments) : FieldInstruction;

    public sealed record Toa(string Arguments) : FieldInstruction;

    /// <summary>
    /// TOC keeps switches such as heading-level ranges inside Arguments; nothing here splits them
    /// out.
    /// </summary>
    public sealed record Toc(string Arguments) : FieldInstruction;

    public sealed record UserAddress(string Arguments) : FieldInstruction;

    public sealed record UserInitial(string Arguments) : FieldInstruction;

    public sealed record Username(string Arguments) : FieldInstruction;

    /// <summary>
    /// XE is the last of the codes that keep raw arguments. The records run in alphabetical order
    /// of field code, and any further code would join them as another sealed record derived from
    /// FieldInstruction.
    /// </summary>
    public sealed record Xe(string Arguments) : FieldInstruction;
}
