/*
 * Exposes a field's instruction, both as raw text and parsed, along with its lock and dirty flags
 * and its field data.
 */
using Lornetec.Docx.Model.FieldInstructions;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content;

public interface IField
{
    string? InstructionText { get; }
    FieldInstruction? Instruction { get; }
    bool? Lock { get; }
    bool? Dirty { get; }
    IReadOnlyXElement? FldData { get; }
}
