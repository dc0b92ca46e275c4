/*
 * Numbering format with no label: At returns null for every index.
 */
namespace Lornetec.Docx.Model.Numbering.Ordinals;

public class NoneOrdinal : Ordinal
{
    public NoneOrdinal() : base(OrdinalFormat.None) { }

    public override string? At(int index)
    {
        return null;
    }
}
