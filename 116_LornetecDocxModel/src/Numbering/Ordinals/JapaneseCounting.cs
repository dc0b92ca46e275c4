/*
 * Writes numbers below 1000 as kanji digits, using '百' for hundreds and '十' for tens, and drops
 * the '\0' placeholders at the end. A hundreds or tens digit of one writes the unit sign alone.
 * For example, 115 gives '百', then '十' (tens 1 becomes table index 10), then '五'. Zero produces an
 * empty string.
 */
using System.Linq;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Model.Numbering.Ordinals;

public class JapaneseCounting : Ordinal
{
    static readonly char[] LookupTable = { '\0', '一', '二', '三', '四', '五', '六', '七', '八', '九', '十' };

    public JapaneseCounting() : base(OrdinalFormat.JapaneseCounting) { }

    public override string At(int index)
    {
        Assert.That(index < 1000, "Japanese Counting only goes to 1000");

        if (index == 10)
        {
            return LookupTable[10].ToString();
        }

        var hundreds = index / 100;
        var tens = (index % 100) / 10;
        if (tens == 1)
        {
            // Index 10 of LookupTable is '十' itself, so a tens digit of one emits only that sign
            // and the following multiplier slot stays '\0'.
            tens = 10;
        }

        var ones = index % 10;
        // A zero ones digit maps to '\0' and is dropped; tens digits above one are followed by '十',
        // e.g. 20 gives '二' then '十'.

        return new[]
        {
            LookupTable[hundreds == 1 ? 0 : hundreds], hundreds > 0 ? '百' : '\0',
            LookupTable[tens], tens > 1 && tens < 10 ? LookupTable[10] : '\0',
            LookupTable[ones]
        }.Where(c => c != '\0').StringConcat();
    }
}
