/*
 * Flags which reading-order bounds look like dates and returns a bool array aligned index by index
 * with the input list. Each text is uppercased and split into words on spaces, hyphens, slashes
 * and apostrophes. Each word is classed as a 2-digit number, a 4-digit number starting with 1 or
 * 2, a word starting with a listed month or open-period prefix, or unknown. The counts of these
 * classes then decide the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.PDFiumTextExtraction.ReadingOrder;


public static class DateHelper
{
    private static readonly char[] WhitespaceOrHyphenOrSlashOrApostrophe = { ' ', '-', '/', '\'' };
    private static readonly string[] KnownDateSubStrings =
    {
        "PRESENT",
        "TIL",
        "CURRENT",
        "TODAY",
        "JAN",
        "FEB",
        "MAR",
        "APR",
        "MAY",
        "JUN",
        "JUL",
        "AUG",
        "OCT",
        "NOV",
        "DEC"
    };

    private enum CharPattern
    {
        Letters = 0,
        Digits2 = 1,
        Digits4 = 2,
        Unknown = 3
    }

    public static bool[] IdentifyDateLikeNodes(IReadOnlyList<ReadingOrderBound> bounds, ReadingOrderPageInformation pageInformation)
    {
        var isDatesBool = new bool[bounds.Count];

        foreach (var (bound, idx) in bounds.SelectWithIndex())
        {
            var text = bound.Text.ToUpperInvariant();

            // Texts of 40 or more characters, or with more than seven non-blank words, stay false
            // and are never classified.
            if (text.Length < 40)
            {
                var words = text.Split(WhitespaceOrHyphenOrSlashOrApostrophe).Where(word => !string.IsNullOrWhiteSpace(word)).ToList();

                if (words.Count <= 7)
                { 
                    var counting = new Counter<CharPattern>(words.Select(a =>
                    {
                        switch (a.Length)
                        {
                            case 2:
                            {
                                if (a.All(char.IsDigit))
                                {
                                    return CharPattern.Digits2;
                                }
                                break;
                            }
                            case 4:
                            {
                                if (a[0].IsAnyOf('1', '2') && a.All(char.IsDigit))
                                {
                                    return CharPattern.Digits4;
                                }
                                break;
                            }
                        }

                        // Any word not matched above, including non-numeric words of two or four
                        // characters, counts as Letters only if it starts with one of the listed
                        // prefixes.
                        return KnownDateSubStrings.Any(a.StartsWith) ? CharPattern.Letters : CharPattern.Unknown;
                    }));

                    // For example, "12/05/2020" gives two Digits2 and one Digits4, and "Jan 2019 -
                    // Present" gives two Letters and one Digits4, so both pass. "12 05" fails
                    // because it has neither a year-like number nor a prefix word.
                    var isDate = counting[CharPattern.Unknown] <= 1
                                 && counting[CharPattern.Letters] <= 2
                                 && counting[CharPattern.Digits2] <= 4
                                 && counting[CharPattern.Digits4] <= 2
                                 && (counting[CharPattern.Digits4] >= 1 || counting[CharPattern.Letters] >= 1);

                    // Any text containing PRESENT counts as a date whatever the counts are, but
                    // only after it has passed the length and word-count gates.
                    if (text.Contains("PRESENT"))
                    {
                        isDate = true;
                    }

                    if (isDate)
                    {
                        isDatesBool[idx] = true;
                    }
                }
            }
        }

        return isDatesBool;
    }
}
