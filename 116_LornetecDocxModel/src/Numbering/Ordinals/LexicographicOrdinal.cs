/*
 * Writes index as a positional number in base alphabet.Length, using the alphabet characters as
 * digits. For example, with a ten-character alphabet, 42 yields remainders 2 and then 4, and
 * reversing gives characters 4 then 2. Zero or a negative index gives an empty string.
 */
using System;
using System.Collections.Generic;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Model.Numbering.Ordinals;

public class LexicographicOrdinal : Ordinal
{
    readonly char[] alphabet;

    protected LexicographicOrdinal(OrdinalFormat format, char[] characters) : base(format)
    {
        this.alphabet = characters;
    }

    public override string At(int index)
    {
        List<char> parts = new List<char>();
        while (index > 0)
        {
            index = Math.DivRem(index, this.alphabet.Length, out int rem);
            parts.Add(this.alphabet[rem]);
        }

        return parts.EnumerateReversed().StringConcat();
    }
}
