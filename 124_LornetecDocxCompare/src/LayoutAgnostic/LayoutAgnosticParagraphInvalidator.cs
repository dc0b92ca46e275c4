/*
 * Decides whether a paragraph's edit script is so fragmented that it reads better as a wholesale
 * rewrite. Classify measures the script while ignoring spaces and periods, and Invalidate then
 * keeps the script, collapses it into one delete/insert pair, or keeps a leading term prefix and a
 * trailing match around a single delete/insert. IsFullRewrite applies the same test to two atom
 * lists through their diffable characters.
 */
namespace Lornetec.Docx.Compare.LayoutAgnostic;

using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Collections;
using Lornetec.CDiff;
using Lornetec.CDiff.LocalCleanup;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;

internal static class LayoutAgnosticParagraphInvalidator
{
    // Punctuation/whitespace tokens ignored when computing the edit script statistics
    private static readonly HashSet<char> s_ignoredTrivialTokens = [' ', '.'];
    private static readonly char[] s_termPrefixDelimiters = [':'];

    public static bool IsFullRewrite(IReadOnlyList<ParagraphAtom> left, IReadOnlyList<ParagraphAtom> right)
    {
        return Classify(SuffixAutomaton.BasicDiffExtended(ToText(left), ToText(right), null, null)) == TextInvalidation.FullRewrite;
    }

    private static TextInvalidation Classify(EditScript a)
    {
        ExtendedEditScriptStats stats = new(a, s_ignoredTrivialTokens);
        // A script with no deleted text or no inserted text is never treated as a rewrite.
        if (stats.DelLength == 0 || stats.InsLength == 0)
        {
            return TextInvalidation.None;
        }
        // For a total of 500, the largest match allowed is max(25, 0.04 × 500 = 20) = 25; below a
        // total of 100, only matches up to 3 long are tolerated.
        double largestAllowed = stats.TotalLength >= 100 ? System.Math.Max(25, 0.04 * stats.TotalLength) : 3;
        // More than 20% equal text, or any single match above the limit, leaves the script
        // unchanged.
        if (stats.EqLength > 0.2 * stats.TotalLength || stats.LargestMatch > largestAllowed)
        {
            return TextInvalidation.None;
        }
        if (!MatchKeepsTermPrefix(a))
        {
            return TextInvalidation.FullRewrite;
        }
        return TextInvalidation.KeepTermPrefix;
    }

    private static string ToText(IReadOnlyList<ParagraphAtom> atoms)
    {
        // Non-diffable atoms are dropped, so the diff only compares their characters.
        return new string(atoms.Where(a => a.IsDiffable).Select(a => a.DiffChar).ToArray());
    }

    // A leading shared match is kept as a term prefix when it contains a term delimiter
    // or is long enough on its own
    private static bool MatchKeepsTermPrefix(EditScript a)
    {
        Equal? e = a.FirstOrDefault()?.Value as Equal;
        if (e == null)
        {
            return false;
        }
        // A leading match such as "Term:" contains the delimiter and is kept whatever its length.
        if (e.Eq.TryFindIndexOfAny(s_termPrefixDelimiters, out _))
        {
            return true;
        }
        return e.Eq.Length >= 25;  // free pass for substantial content
    }

    public static EditScript Invalidate(EditScript edits)
    {
        return Classify(edits) switch
        {
            TextInvalidation.FullRewrite => FullRewrite(edits),
            TextInvalidation.KeepTermPrefix => KeepTermPrefix(edits),
            _ => edits,
        };
    }

    private static EditScript FullRewrite(EditScript a)
    {
        (string left, string right) = a.LeftAndRightText();
        EditScript result = new(a.Start.Left, a.Start.Right);
        result.AppendDelIns(left, right);
        return result;
    }

    private static EditScript KeepTermPrefix(EditScript a)
    {
        EditScript edits = new(a.Start.Left, a.Start.Right);
        Key l = a.Start;
        Key r = a.End;
        Equal? e = a.FirstOrDefault()?.Value as Equal;
        if (e != null)
        {
            edits.AppendEqual(e.Eq);
            l += e;
        }
        Equal? e2 = a.LastOrDefault()?.Value as Equal;
        if (e2 != null)
        {
            r -= e2;
        }
        // If neither end of the script is an Equal, the bounds never moved and there is nothing to
        // keep, so the whole script is rewritten.
        if (l == a.Start && r == a.End)
        {
            return FullRewrite(a);
        }
        (string left, string right) = a.GetRange(l, r).LeftAndRightText();
        edits.AppendDelIns(left, right);
        if (e2 != null)
        {
            edits.AppendEqual(e2.Eq);
        }
        return edits;
    }
}

internal enum TextInvalidation { None, FullRewrite, KeepTermPrefix }
