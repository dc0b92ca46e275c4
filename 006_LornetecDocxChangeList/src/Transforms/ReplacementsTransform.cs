using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.ChangeList.Models.Operations;
using Lornetec.Docx.ChangeList.Models.Tokens;

namespace Lornetec.Docx.ChangeList.Transforms
{
    /// <summary>
    /// Strategy - if a paragraph has a deletion followed *immediately* by an insertion,
    /// of the same type, combine into a replacement.
    /// </summary>
    internal static class ReplacementsTransform
    {
        /// <summary>
        /// The deletion and insertion must be adjacent in the list. Anything between them,
        /// including another operation, prevents the merge.
        /// </summary>
        public static IEnumerable<IOperation> Run(
            IReadOnlyList<IUnaryOperation> operations
        )
        {
            var final = new List<IOperation>();

            if (!operations.Any())
                return final;

            final.Add(operations[0]);
            foreach (IUnaryOperation operation in operations.Skip(1))
            {
                // A replacement that was just added is not a UnaryOperation (assuming
                // BuildReplacement returns another type), so it cannot merge again. Each deletion
                // pairs with at most one insertion.
                var last = final.Last() as UnaryOperation;
                // check is deletion-insertion-combo
                if (last is null || !IsDeletionInsertionCombo(last, operation))
                {
                    final.Add(operation);
                }
                // replace
                else
                {
                    // The deletion is removed and replaced in the same position, so the order of
                    // operations is preserved.
                    final.RemoveAt(final.Count - 1); // pop
                    final.Add( // replace
                        OperationFactory.BuildReplacement(
                            last.Token,
                            operation.Token,
                            operation.Author
                        )
                    );
                }
            }

            return final;
        }

        /// <summary>
        /// Strategy - a) they both have the same type, b) they are of the same type
        /// c) they are from the same parent token id, specifically (math, footnotereference, run-content)
        /// Specifically, test cases which this addresses would be:
        ///
        /// - Mathematical Tokens
        /// - Latex Tokens
        /// </summary>
        private static bool IsDeletionInsertionCombo(
            IUnaryOperation a, IUnaryOperation b
        )
        {
            // The type comparison uses the exact runtime type, so subclasses of the same base do
            // not match.
            return a.Type == OperationType.Deletion // a is deletion
                   && b.Type == OperationType.Insertion // b is insero
                   && a.Token.GetType() == b.Token.GetType() // they're the same type
                   && SupportedDiffTokenType(a.Token) // is either: run, number, foot, or math (latex)
                   && MatchingTokenTypes(a.Token, b.Token);
        }

        /// <summary>
        /// Defines how to determine if a numbering token and "new" token,
        /// belong within a single operation, specifically the replacing of a replaced
        /// numbering token, if swapped...
        /// <para>
        /// I think this is a bug in the compare type, but the replace token,
        /// doesn't have the same rectangleIndex - so we don't know the type
        /// of numbering its replacing...
        /// </para>
        /// </summary>
        private static bool MatchingTokenTypes(Token a, Token b)
        {
            // match on rectangle index
            return a is NumberingToken t1 && b is NumberingToken t2
                ? t1.RectangleIndex + 1 == t2.RectangleIndex
                : a.ParentId == b.ParentId;
        }

        /// <summary>
        /// ImageToken is accepted here, but its match still goes through ParentId in
        /// MatchingTokenTypes.
        /// </summary>
        private static bool SupportedDiffTokenType(Token a)
        {
            // We only support certain token types for deletion + insertion combos,
            // specifically math & math latex + footnoteref
            return a is RunContentToken or NumberingToken or
                FootnoteReferenceToken or MathToken or
                // we'll assume images follow same replace strategy - further test cases would add this.
                ImageToken;
        }
    }
}
