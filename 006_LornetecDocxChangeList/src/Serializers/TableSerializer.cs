/*
 * Converts a table, its rows and its cells into tokens, each node taking a fresh id from the
 * shared TokenIdManager before its children are serialized through RevisionTokenizer with that id
 * as parent. Revisions move upward: a cell keeps the revision read from its model node, a row
 * becomes a deletion or insertion when all its cells are cell deletions or insertions, and a table
 * takes its first child's revision when all its rows are deleted or all inserted. Column indices
 * are left empty on cells and filled in by the row once every cell is built.
 */
using Lornetec.Docx.ChangeList.Models.Tokens;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Styles.Properties;
using Lornetec.Docx.Model.Styles.PropertyContainers;
using Lornetec.Utilities.NetStandard.Collections;

namespace Lornetec.Docx.ChangeList.Serializers;

internal static class TableSerializer
{
    public static IEnumerable<Token> HandleTable(Model.Content.Table tbl, TokenId parentId, ChangeListState state)
    {
        TokenId id = state.TokenIdManager.GetNextTokenId();

        ImmutableList<Token> children = RevisionTokenizer.SerializeChildren(tbl, id, state).AsImmutableList();
        Revision? revision = DetermineTableRevision(children);
        yield return new TableToken(id, parentId, children, revision);

        static Revision? DetermineTableRevision(ImmutableList<Token> children)
        {
            if (children.All(t => t is not TableRowToken row || row.Revision is Revision.Delete))
            {
                // When every row is deleted, the first child's revision stands for the whole
                // table; tokens that are not rows are ignored by the test.
                return children[0].Revision;
            }
            if (children.All(t => t is not TableRowToken row || row.Revision is Revision.Insert))
            {
                return children[0].Revision;
            }

            return null;
        }
    }

    public static IEnumerable<Token> HandleTableRow(
        Model.Content.TableRow tr,
        TokenId parentId,
        ChangeListState state)
    {
        TokenId id = state.TokenIdManager.GetNextTokenId();
        ImmutableList<Token> children = AmendRowWithGridBeforeValue(
            RevisionTokenizer
                .SerializeChildren(tr, id, state)
                .AsImmutableList(),
            tr.Style.Properties.GetValueOrDefault<GridBefore>()?.Value ?? 0);

        Revision? revision = DetermineTableRowRevision(children);

        yield return new TableRowToken(id, parentId, children, revision);

        static ImmutableList<Token> AmendRowWithGridBeforeValue(ImmutableList<Token> children, int gridBefore)
        {
            // Counting starts at the row's gridBefore (0 when absent); each cell advances it by
            // its span, default 1, so gridBefore 1 with spans 2 and none gives indices 1 and 3;
            // other tokens neither get nor advance an index.
            int columnIndex = gridBefore;
            List<Token> adjustedChildren = new(children.Count);
            foreach (Token token in children)
            {
                if (token is not TableCellToken tct)
                {
                    adjustedChildren.Add(token);
                    continue;
                }

                adjustedChildren.Add(tct with { ColumnIndex = columnIndex });
                columnIndex += tct.GridSpan.GetValueOrDefault(1);
            }

            return adjustedChildren.AsImmutableList();
        }

        static Revision? DetermineTableRowRevision(ImmutableList<Token> children)
        {
            if (children.All(t => t is not TableCellToken cell || cell.Revision is Revision.CellDelete))
            {
                // The row revision reuses the first cell's author and date; a row with no cell
                // tokens passes the All test but yields null here.
                Revision? deletedCell = children.FirstOrDefault(c => c is TableCellToken)?.Revision;

                return deletedCell is null
                    ? null
                    : new Revision.Delete(deletedCell.Author, deletedCell.Date);
            }

            if (children.All(t => t is not TableCellToken cell || cell.Revision is Revision.CellInsert))
            {
                Revision? insertedCell = children.FirstOrDefault(c => c is TableCellToken)?.Revision;

                return insertedCell is null
                    ? null
                    : new Revision.Insert(insertedCell.Author, insertedCell.Date);
            }
            return null;
        }
    }

    public static IEnumerable<Token> HandleTableCell(
        Model.Content.TableCell tc,
        TokenId parentId,
        ChangeListState state)
    {
        TokenId id = state.TokenIdManager.GetNextTokenId();

        int? gridSpan = tc.Style.Properties.GetValueOrDefault<GridSpan>()?.Value;

        string? verticalMerge = DetermineCellMergeRestriction(tc.Style.Properties);

        state.Shader.Shade(tc, id);
        ImmutableList<Token> cellChildren = RevisionTokenizer.SerializeChildren(tc, id, state).AsImmutableList();

        // The revision is now encapsulated within this token model. Destroy it as it is no longer required.
        Revision? revision = tc.Revision;
        tc.DangerousSetRevisionNull();

        // ColumnIndex stays null here; HandleTableRow assigns it from the cell's position.
        yield return new TableCellToken(id, parentId, gridSpan, verticalMerge, ColumnIndex: null, ChildTokens: cellChildren, Revision: revision);

        static string? DetermineCellMergeRestriction(TableCellProperties tcp)
        {
            // Any VMerge value other than Restart maps to "continue"; no VMerge property maps to
            // null.
            return tcp.GetValueOrDefault<VMerge>() switch
            {
                null => null,
                { Value: CellMergeType.Restart } => "restart",
                _ => "continue"
            };
        }
    }
}
