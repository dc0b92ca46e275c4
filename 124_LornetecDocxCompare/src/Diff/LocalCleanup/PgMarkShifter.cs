/*
 * Moves a shared newline out of a run of inserted or deleted paragraphs, so that the unchanged
 * paragraph mark ends the changed paragraph instead of following it. The first two operations are
 * kept as they are. After that, each Equal that starts a new paragraph and follows a run of DelIns
 * is examined, provided the Equal before that run does not end with a delimiter. The run is merged
 * into one delete/insert pair and handed to ShiftPgMark. When ShiftPgMark produces nothing, the
 * original run and the Equal are put back unchanged.
 */
using System.Text;
using Lornetec.Collections;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Compare.Diff.LocalCleanup;

/// <summary>
/// Shifts paragraph marks (Equal) after any newlines to the end of the paragraph for cases where a paragraph has been
/// inserted or deleted.
/// </summary>
internal static class PgMarkShifter
{
    public static IEnumerable<Operation> AdjustPgMarksAfterDeletedOrInsertedParagraphs(
        IEnumerable<Operation> operations,
        char[] paragraphDelimiters,
        IReadOnlyCharSet immovableChars)
    {
        var opList = operations.ToList();

        List<Operation> op = opList.Take(2).ToList();

        foreach (var operation in opList.Skip(2))
        {
            if (operation is not Equal eq || !BeginsNewParagraph(eq, immovableChars))
            {
                op.Add(operation);
                continue;
            }

            if (op[^1] is not DelIns)
            {
                op.Add(operation);
                continue;
            }

            // Walks back over consecutive DelIns; if the list holds nothing but DelIns, there is
            // no preceding Equal and the operation is simply appended.
            int i = op.Count - 2;

            while (i >= 0 && op[i] is DelIns)
            {
                i--;
            }

            if (i == -1)
            {
                op.Add(operation);
                continue;
            }

            // An Equal that already ends in a paragraph delimiter needs no shift.
            if (((Equal)op[i]).Eq.ToString().LastOrDefault().IsAnyOf(paragraphDelimiters))
            {
                op.Add(operation);
                continue;
            }

            List<Operation> delIns = new List<Operation>();
            StringBuilder del = new StringBuilder();
            StringBuilder ins = new StringBuilder();
            for (int j = i + 1; j < op.Count; j++)
            {
                delIns.Add(op[j]);
                del.Append(op[j].Del);
                ins.Append(op[j].Ins);
            }

            // The merged run is removed before the attempt; the else branch below puts it back
            // when no shift applies.
            op.RemoveRange(i + 1, op.Count - i - 1);

            var shifted = new DelIns(del, ins).ShiftPgMark(eq).ToList();

            if (shifted.Any())
            {
                op.AddRange(shifted);
            }
            else
            {
                op.AddRange(delIns);
                op.Add(eq);
            }
        }

        return op.ToList();
    }

    private static IEnumerable<Operation> ShiftPgMark(this DelIns a, Equal b)
    {
        var leftPara = a.Del.ToString();
        var rightPara = a.Ins.ToString();

        var rightText = b.Eq.ToString();

        // BeginsNewParagraph has already found a newline within the first three characters, so
        // First finds a match.
        var pos = Enumerable.Range(0, System.Math.Min(b.Eq.Length, 3)).First(i => b.Eq[i] == '\n');

        var firstIns = rightText.Substring(0, pos);

        // Example: Del "A\nB", Ins "C", Equal "x\nrest" gives DelIns("A","Cx"), Equal("\n"),
        // DelIns("Bx\n", null), Equal("rest"). Both sides still read the same as before.
        if (MoveLeftNewlineToRightPara(leftPara, rightPara))
        {
            var newLeftFirstPara = leftPara.Substring(0, leftPara.IndexOf('\n'));
            var newLeftRemainder = leftPara.Substring(leftPara.IndexOf('\n') + 1) + firstIns + '\n';

            yield return new DelIns(newLeftFirstPara, rightPara + firstIns);
            yield return new Equal('\n'.ToString());
            yield return new DelIns(newLeftRemainder, null);
            yield return new Equal(rightText[(pos + 1)..]);

            yield break;
        }

        // Mirror case: the inserted text holds the inner newline and the deleted text holds none.
        if (MoveLeftNewlineToRightPara(rightPara, leftPara))
        {
            var newRightFirstPara = rightPara.Substring(0, rightPara.IndexOf('\n'));  
            var newRightRemainder = rightPara.Substring(rightPara.IndexOf('\n') + 1) + firstIns + '\n';

            yield return new DelIns(leftPara + firstIns, newRightFirstPara);
            yield return new Equal('\n'.ToString());
            yield return new DelIns(null, newRightRemainder);
            yield return new Equal(rightText[(pos + 1)..]);

            yield break;
        }
    }

    private static bool BeginsNewParagraph(Equal eq, IReadOnlyCharSet immovableChars)
    {
        // Looks only at the first three characters; reaching an immovable character before a
        // newline rules the Equal out.
        for (int i = 0; i < System.Math.Min(eq.Eq.Length, 3); i++)
        {
            var c = eq.Eq[i];

            if (c is '\n')
            {
                return true;
            }

            if (c.IsAnyOf(immovableChars))
            {
                return false;
            }
        }

        return false;
    }

    private static bool MoveLeftNewlineToRightPara(string left, string right)
    {
        if (right.Contains('\n'))
        {
            return false;
        }

        // The newline must lie inside the text and not at its end, so that some text is left to
        // split off after it.
        return left.Contains('\n') && left.Last() != '\n';
    }
}
