/*
 * Turns a document's token trees into a flat list of edit operations, one list per document part.
 * Each tree is walked depth-first into unary operations, then filtered and handed in order to
 * child filtering, replacement and move transforms.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Docx.ChangeList.Models;
using Lornetec.Docx.ChangeList.Models.Operations;
using Lornetec.Docx.ChangeList.Models.Tokens;
using Lornetec.Docx.ChangeList.Transforms;

namespace Lornetec.Docx.ChangeList.Transforms;

internal static class OperationTransformer
{
    /// <summary>
    /// Each header, footer, footnote and endnote dictionary keeps its original keys, and each part
    /// is run through the same pipeline.
    /// </summary>
    public static OperationsByPart<IOperation> Run(
        TokensByPart tokensByPart) =>
        new OperationsByPart<IOperation>
        {
            MainDocOperations = Run(tokensByPart.MainDocTokens).AsReadOnlyList(),
            HeaderOperations = tokensByPart.HeaderTokens.ToDictionary(kv => kv.Key,
                kv => Run(kv.Value).AsReadOnlyList()),
            FooterOperations = tokensByPart.FooterTokens.ToDictionary(kv => kv.Key,
                kv => Run(kv.Value).AsReadOnlyList()),
            FootnoteOperations = tokensByPart.FootnoteTokens.ToDictionary(kv => kv.Key,
                kv => Run(kv.Value).AsReadOnlyList()),
            EndnoteOperations = tokensByPart.EndnoteTokens.ToDictionary(kv => kv.Key,
                kv => Run(kv.Value).AsReadOnlyList()),
        };

    public static IEnumerable<IOperation> Run(RootToken root)
    {
        // Bookmarks, unrevised paragraphs and unrevised paragraph breaks are dropped before
        // numbering, so numbering compares only the operations that remain.
        return root
         .Apply(TraverseOperations)
         .Apply(l => l.Where(op => op.Token is not BookmarkToken))
         .Apply(l => l.Where(op => op.Token is not ParagraphToken {Revision: null}))
         .Apply(l => l.Where(op => op.Token is not BreakToken {BreakType: ChangeListBreakType.Paragraph, Revision: null}))
         .Apply(NumberingParaTransform)
         .Apply(FilterChildOperations.Run)
         .AsReadOnlyList()
         .Apply(ReplacementsTransform.Run)
         .Apply(MovesTransform.Run);
    }

    private static IEnumerable<IUnaryOperation> NumberingParaTransform(IEnumerable<IUnaryOperation> list)
    {
        var operations = list.AsList();
        // A revised paragraph break is dropped when the previous operation in the input has a
        // revision of the same type; for example, an insertion then an inserted break keeps only
        // the first. Index 0 is always kept.
        return operations.Where((op, index) =>
            op.Token is not BreakToken {BreakType: ChangeListBreakType.Paragraph} ||
            op.Token.Revision == null || index == 0 ||
            op.Token.Revision.GetType() != operations[index - 1].Token.Revision?.GetType());
    }

    /// <summary>
    /// Pre-order walk: each container's operation comes before those of its descendants.
    /// </summary>
    private static IEnumerable<IUnaryOperation> TraverseOperations(ContainerToken container)
    {
        foreach (var token in container.ChildTokens)
        {
            yield return OperationFactory.BuildUnaryOperation(token);

            if (token is ContainerToken childContainer)
            {
                foreach (var childOperation in TraverseOperations(childContainer))
                {
                    yield return childOperation;
                }
            }
        }
    }
}
