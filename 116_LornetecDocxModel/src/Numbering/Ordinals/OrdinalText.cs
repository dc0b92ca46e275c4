/*
 * Spells integers below 1000 as English ordinal words. Values under 100 come straight from
 * TwoDigits, while larger values take the cardinal hundreds word from CardinalText.Ordinals. The
 * result then ends in "th" or in the lower-cased two-digit tail. Zero gives "Zero".
 */
using System;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Model.Numbering.Ordinals;

public class OrdinalText : Ordinal
{
    static readonly string[] ZeroToNineteen =
    {
        "Zero", "First", "Second", "Third", "Fourth", "Fifth", "Sixth", "Seventh", "Eighth", "Ninth", "Tenth",
        "Eleventh", "Twelfth", "Thirteenth", "Fourteenth", "Fifteenth", "Sixteenth", "Seventeenth", "Eighteenth", "Nineteenth"
    };

    /// <summary>
    /// Entries 0 and 1 are empty because TwoDigits serves every value below 20 from ZeroToNineteen
    /// and never reaches this table for them.
    /// </summary>
    static readonly string[] twoDigitOrdinals =
    {
        "", "", "Twentieth", "Thirtieth", "Fortieth", "Fiftieth", "Sixtieth", "Seventieth", "Eightieth", "Ninetieth"
    };

    static readonly string[] twoDigitCardinals =
    {
        "", "", "Twenty", "Thirty", "Forty", "Fifty", "Sixty", "Seventy", "Eighty", "Ninety"
    };

    public OrdinalText() : base(OrdinalFormat.OrdinalText) { }

    public override string? At(int index)
    {
        Assert.That(index < 1000, "cardinal text ordinal only goes to 1000");

        // Computed before the branch because both the below-100 result and the tail after the
        // hundreds use it.
        var low = TwoDigits(index % 100);
        if (index < 100)
        {
            return low ?? "";
        }

        var hundreds = index / 100;
        // The hundreds digit takes the cardinal form, so 300 gives "Three hundred" + "th",
        // which is "Three hundredth".
        var hundredsS = CardinalText.Ordinals[hundreds] + " hundred";
        if (index % 100 == 0)
        {
            return hundredsS + "th";
        }
        else
        {
            // The tail is lower-cased after the hundred, e.g. 342 gives "Three hundred
            // forty-second".
            return hundredsS + " " + low?.ToLowerInvariantQuiet();
        }
    }

    /// <summary>
    /// Values below 20 come from the table directly. Exact tens come from twoDigitOrdinals, so 40
    /// gives "Fortieth". Any other value joins the cardinal tens word and the lower-cased ordinal
    /// ones word with a hyphen, so 47 gives "Forty-seventh".
    /// </summary>
    private static string? TwoDigits(int a)
    {
        Assert.That(a < 100, "index < 100");

        if (a < 20)
        {
            // [0, 19]
            return ZeroToNineteen[a];
        }

        var n10 = Math.DivRem(a, 10, out var rem);
        if (rem != 0)
        {
            return twoDigitCardinals[n10] + "-" + ZeroToNineteen[rem].ToLowerInvariantQuiet();
        }
        else
        {
            return twoDigitOrdinals[n10];
        }
    }
}
