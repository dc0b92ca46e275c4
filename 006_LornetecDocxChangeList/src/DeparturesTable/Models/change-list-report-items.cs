/*
 * Turns a clause's tokens into its visible changes, merging each run of adjacent tokens with the
 * same revision kind into one ClauseChange holding their ids. Tokens without a recognised revision
 * end a run and are dropped, and a clause whose HasChanges is false yields an empty list.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Content;
namespace Lornetec.Docx.ChangeList.DeparturesTable.Models;
public record StatusDetails(string Label, string Color);
public sealed record ClauseChange(
    string Kind,
    IReadOnlyList<string> TokenIds);
public static class ClauseChangeContract
{
    public static bool HasVisibleChange(
        this ExtendedClauseInfo clause)
    {
        return VisibleChanges(clause).Any();
    }

    public static IReadOnlyList<ClauseChange> VisibleChanges(
        IEnumerable<ExtendedClauseInfo> clauses)
    {
        // Concatenates each clause's changes, keeping clause order.
        return clauses
            .SelectMany(VisibleChanges)
            .ToList();
    }

    public static IReadOnlyList<ClauseChange> VisibleChanges(
        ExtendedClauseInfo clause)
    {
        if (!clause.HasChanges)
            return new List<ClauseChange>();

        var changes = new List<ClauseChange>();
        // A null lastKind marks an unchanged stretch with no open run.
        string lastKind = null;
        var tokenIds = new List<string>();

        foreach (var token in clause.Tokens)
        {
            var kind = ClassifyRevision(token.Revision);

            // Example: tokens Insert, Insert, none, Delete give insertion [t1, t2] then deletion
            // [t4].
            if (kind == lastKind)
            {
                if (kind != null)
                    tokenIds.Add(token.Id);
            }
            else
            {
                if (lastKind != null)
                    changes.Add(new ClauseChange(lastKind, tokenIds));

                lastKind = kind;
                // A fresh list per run keeps earlier ClauseChange ids untouched.
                tokenIds = kind != null
                    ? new List<string> { token.Id }
                    : new List<string>();
            }
        }

        // Emits the run still open after the last token.
        if (lastKind != null)
            changes.Add(new ClauseChange(lastKind, tokenIds));

        return changes;
    }

    static string ClassifyRevision(Revision revision)
    {
        return revision switch
        {
            Revision.Insert       => "insertion",
            Revision.Delete       => "deletion",
            Revision.MoveFrom     => "move-origin",
            Revision.MoveTo       => "move-destination",
            _                     => null,
        };
    }
}
