/*
 * Marks moved, inserted and deleted content in an HTML tree by turning the left and right leaf
 * content under a root into character strings of atoms and diffing them with move detection. The
 * edit script is converted to a shared array of move atoms, which each side reads through its own
 * aligner. Each original leaf is then replaced by new elements rebuilt from its slice of atoms,
 * split wherever the change type changes. The character manager must be the same one used to build
 * the leaf collections, since its special characters become word boundaries in the diff.
 */
using System.Text;
using Lornetec.CDiff;
using Lornetec.Collections;
using Lornetec.Compare.Common;
using Lornetec.Compare.Common.Moves;
using Lornetec.Html.Compare.Comparison.RunContent;
using Lornetec.Html.Compare.Utils;
using Lornetec.Html.Model.Elements;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Html.Compare.Comparison.Moves;

internal class MoveDetector
{
    /// <summary>
    /// Used both as the automaton's minimum match length and as the converter's threshold for
    /// grouping matches into moves.
    /// </summary>
    private const int MinimumMoveLength = 20;

    private readonly UniqueCharacterManager m_characterManager;

    public MoveDetector(UniqueCharacterManager characterManager)
    {
        m_characterManager = characterManager;
    }

    public void DetectMoves(HtmlElement root)
    {
        (PaddedLeafCollection left, PaddedLeafCollection right) =
            LeafCollectionBuilder.Collect(m_characterManager, root);

        // Nothing to compare
        if (left.Leaves.Count == 0 || right.Leaves.Count == 0)
        {
            return;
        }

        // Diffing must finish before any leaf is replaced, because the summary indexes atoms
        // collected from the unmodified tree.
        EditScript operations = Diff(left, right);
        MoveSummary summary =
            OperationToMoveAtomConverter.Convert(operations, left.Atoms.ToArray(), right.Atoms.ToArray());

        foreach (LeafElement leaf in left.Leaves)
        {
            // The leaf's span is in left atom positions, so the aligner maps it into diff
            // positions to slice the shared atom array.
            AtomSpan diffLeaf = summary.LeftAligner.ToDiff(leaf.Span);
            // Atoms without a left projection are dropped, as is padding, so padding never becomes
            // visible content.
            IEnumerable<HtmlElement> elements = new ArraySegment<MoveAtom>(summary.Atoms, diffLeaf.From, diffLeaf.Length)
                .Select(at => at.AsLeft())
                .WhereNotNull()
                .Where(at => at.Atom is not PaddingAtom)
                .GroupAdjacent(PredicateFunctionFor)
                .Select(g => RebuildRunElement(g[0].ChangeType, g.Select(p => p.Atom)));

            // Each leaf is replaced by as many elements as there are adjacent groups of one change
            // type.
            leaf.Element.ReplaceWith(elements);
        }

        // Mirrors the left pass, using the right aligner and right projections.
        foreach (LeafElement leaf in right.Leaves)
        {
            AtomSpan diffLeaf = summary.RightAligner.ToDiff(leaf.Span);
            IEnumerable<HtmlElement> elements = new ArraySegment<MoveAtom>(summary.Atoms, diffLeaf.From, diffLeaf.Length)
                .Select(at => at.AsRight())
                .WhereNotNull()
                .Where(at => at.Atom is not PaddingAtom)
                .GroupAdjacent(PredicateFunctionFor)
                .Select(g => RebuildRunElement(g[0].ChangeType, g.Select(p => p.Atom)));

            leaf.Element.ReplaceWith(elements);
        }
    }

    private static HtmlElement RebuildRunElement(ChangeType changeType, IEnumerable<IAtom> atoms)
    {
        atoms = atoms.ToList();
        IAtom first = atoms.First();

        switch (first)
        {
            case IndivisibleAtom indivisibleAtom:
                // The grouping predicate never joins an indivisible atom to a neighbour, so such a
                // group holds exactly one atom.
                Assert.That(atoms.Count() == 1, "atoms.Count() == 1");
                return (HtmlElement)indivisibleAtom.Element.AsChangeType(
                    changeType);

            case TextAtom textAtom:
                return RebuildTextElement(textAtom.TextElement, changeType,
                    atoms);

            default:
                throw new InvalidOperationException(
                    $"Encountered unexpected atom type {first.GetType().Name} in RebuildRunElement");
        }
    }

    private static HtmlTextElement RebuildTextElement(
        HtmlTextElement element,
        ChangeType changeType,
        IEnumerable<IAtom> atoms)
    {
        // The text is rebuilt from each atom's encoding character, while attributes come from the
        // first atom's element.
        var text = new string(atoms
            .Select(at => at.Encoding)
            .ToArray());

        return new HtmlTextElement {Attributes = element.Attributes, Value = text, ChangeType = changeType};
    }

    private bool PredicateFunctionFor(ProjectedMove a, ProjectedMove b)
    {
        // We can only group moves that are indentical - padding doesn't matter
        IAtom a1 = a.Atom;
        IAtom b1 = b.Atom;
        // Adjacent atoms group only if neither is indivisible and both share a change type.
        return !(a1 is IndivisibleAtom || b1 is IndivisibleAtom) && a.ChangeType == b.ChangeType;
    }

    private EditScript Diff(PaddedLeafCollection left, PaddedLeafCollection right)
    {
        // Both padding characters act as word boundaries and paragraph delimiters, so matches and
        // moves are split at leaf edges.
        var encodings = new[] {left.Padding.Encoding, right.Padding.Encoding};
        char[] specialCharactrers = m_characterManager.GetAllSpecialCharacters();
        var characterOption = new CharacterOptions(
            AdditionalWordBoundaries: encodings.Concat(specialCharactrers).ToArray(),
            GrammarAgnosticCharacters: Lornetec.Compare.Common.CharSet.Empty,
            Sentinels: Array.Empty<char>(),
            ParagraphDelimiters: encodings,
            LocalCleanupStrategy: default(LocalCleanupStrategy));

        // Only the sentinels and word boundaries reach the automaton, while the full options go to
        // the move converter below.
        EditScript operations =
            SuffixAutomaton.DiffWithAdvancedMovesExtended(
                left.AsString(),
                right.AsString(),
                characterOption.Sentinels,
                characterOption.AdditionalWordBoundaries,
                default(LocalCleanupStrategy),
                MinimumMoveLength,
                null);

        var moveConverter = new MatchToMoveConverter(MinimumMoveLength, characterOption);

        return moveConverter.GroupMatchesIntoMoves(operations);
    }

    /// <summary>
    /// Longer moves may span larger distances: length 30 passes at distance 800 but not 1200,
    /// length 100 passes at 2000 but not 3000, and length 200 or more passes at any distance.
    /// </summary>
    private static bool IsMoveAcceptable(int distance, int length)
    {
        if (length == 0)
        {
            return false;
        }

        if (length >= 200)
        {
            return true;
        }

        if (distance <= 500)
        {
            return true;
        }

        if (length < 50)
        {
            return distance < 1000;
        }

        return distance < 3000;
    }

    private static void ReplaceWithDelIns(EditScript script, ISkipListNode<Key, Operation> node)
    {
        // The replacement covers the node's left and right keys, so ReplaceRange swaps that
        // stretch for one delete and insert pair.
        var replacement = new EditScript(node.Key.Left, node.Key.Right);
        replacement.AppendDelIns(node.Value.Del, node.Value.Ins, default(DelInsLabel));
        script.ReplaceRange(replacement);
    }

    private static int CountSignificantLength(StringBuilder builder)
    {
        string text = builder.ToString();
        int leading = text.TakeWhile(IsIgnorableContent).Count();
        int trailing = text.Reverse().TakeWhile(IsIgnorableContent).Count();
        // For all-ignorable text such as "__ ", leading and trailing are both 3, giving -3, which
        // is clamped to 0.
        return Math.Max(0, text.Length - leading - trailing);
    }

    public static bool IsIgnorableContent(char c)
    {
        // Underscores and any Unicode whitespace count as ignorable.
        if (c == '_')
        {
            return true;
        }

        if (char.IsWhiteSpace(c))
        {
            return true;
        }

        return false;
    }
}

internal sealed record AtomSpan(int From, int Length)
{
    /// <summary>
    /// To is the exclusive end, set once from the constructor values: From 4 and Length 3 give 7.
    /// </summary>
    public int To = From + Length;
}

internal sealed record LeafElement(AtomSpan Span, IRunContent Element);
