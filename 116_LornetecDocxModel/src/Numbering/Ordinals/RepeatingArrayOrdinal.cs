/*
 * Labels an index with a symbol from characters repeated 1 + (index - 1) / length times. With
 * Chicago's four symbols, 5 gives "**" and 6 gives two of the second symbol. Index must be at
 * least 1, because zero makes rem -1 and the array lookup throws.
 */
using System;

namespace Lornetec.Docx.Model.Numbering.Ordinals;

public class RepeatingArrayOrdinal : Ordinal
{
    readonly char[] characters;

    protected RepeatingArrayOrdinal(OrdinalFormat format, char[] characters) : base(format)
    {
        this.characters = characters;
    }

    public override string At(int index)
    {
        int length = 1 + Math.DivRem(index - 1, this.characters.Length, out int rem);
        char character = this.characters[rem];
        return new string(character, length);
    }
}

public class ChicagoOrdinal : RepeatingArrayOrdinal
{
    static readonly char[] characters = { '*', '\u2020', '\u2021', '\u00A7' };

    public ChicagoOrdinal() : base(OrdinalFormat.Chicago, characters) { }
}
