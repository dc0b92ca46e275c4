namespace Lornetec.Docx.Layout.Engine.MathLayout;

// The atom-class patterns below list many alternatives per arm.
#pragma warning disable S1067 // Expressions should not be too complex

using System.Collections.Generic;
using Lornetec.Docx.Layout.Model;

/// <summary>The ISO 31-2 math atom classes, in the order the spacing table tabulates them.</summary>
internal enum MathAtomClass
{
    Ordinary,
    Operator,
    Binary,
    Relation,
    Open,
    Close,
    Punctuation,
    Inner,
}

/// <summary>
/// The display-math inter-atom spacing table (TeX total math spacing, TeXBook p. 170).
/// </summary>
internal static class MathSpacing
{
    // Rows are the left atom class, columns the right; each entry is a space in eighteenths of
    // an em. A positive entry applies at every script level, while a negative entry applies
    // only at level 0 and is suppressed in scripts.
    private static readonly int[,] Table =
    {
        //            Ord Op  Bin Rel Open Close Punct Inner
        /* Ord   */ { 0, 3, -4, -5, 0, 0, 0, -3 },
        /* Op    */ { 3, 3, 0, -5, 0, 0, 0, -3 },
        /* Bin   */ { -4, -4, 0, 0, -4, 0, 0, -4 },
        /* Rel   */ { -5, -5, 0, 0, -5, 0, 0, -5 },
        /* Open  */ { 0, 0, 0, 0, 0, 0, 0, 0 },
        /* Close */ { 0, 3, -4, -5, 0, 0, 0, -3 },
        /* Punct */ { -3, -3, -3, -3, -3, -3, -3, -3 },
        /* Inner */ { -3, 3, -4, -5, -3, 0, -3, -3 },
    };

    /// <summary>
    /// The interatom space (points) between two atom classes at a script level: an entry takes
    /// its magnitude in eighteenths of an em; a positive entry survives at any level, a negative
    /// entry only at level 0.
    /// </summary>
    public static double Space(MathAtomClass left, MathAtomClass right, int level, double emPoints)
    {
        // Row and column come from the enum's numeric value, so MathAtomClass must keep its
        // declaration order in step with the table. Reordering or inserting a member shifts every
        // lookup.
        int code = Table[(int)left, (int)right];

        // Script styles suppress the negative-coded spaces.
        if (level >= 1 && code < 0)
        {
            return 0d;
        }

        // The magnitude is in eighteenths of an em. At a 12 pt em, Ord next to Rel (-5) gives 5 ×
        // 12 / 18 ≈ 3.33 pt at level 0 and 0 in any script. Ord next to Op (3) gives 2 pt at every
        // level.
        return System.Math.Abs(code) * emPoints / 18d;
    }

    /// <summary>
    /// The atom class of a classified node: n-ary operators and function names are Operator
    /// atoms, fractions and delimiters Inner atoms.
    /// </summary>
    public static MathAtomClass Classify(MathNode node) => node switch
    {
        MathNary => MathAtomClass.Operator,
        MathFraction => MathAtomClass.Inner,
        MathDelimiter => MathAtomClass.Inner,

        // A bare function name is an operator atom; its argument adjoins as ordinary.
        MathFunction => MathAtomClass.Operator,
        _ => MathAtomClass.Ordinary,
    };

    /// <summary>
    /// A run's text split by atom class: normal-styled or literal runs are one Ordinary piece,
    /// while otherwise each maximal stretch of scalars sharing an atom class forms one piece.
    /// </summary>
    public static IReadOnlyList<(string Text, MathAtomClass Class)> SegmentRun(MathRun run)
    {
        string text = run.Text;
        if (text.Length == 0)
        {
            // An empty run yields no pieces, so it contributes no atom and no spacing.
            return System.Array.Empty<(string, MathAtomClass)>();
        }

        // Normal-styled and literal runs skip per-character classification, so text like "a+b"
        // stays one Ordinary piece with no binary spacing inside it.
        if (run.MathStyle.Normal || run.Literal)
        {
            return new[] { (text, MathAtomClass.Ordinary) };
        }

        var segments = new List<(string Text, MathAtomClass Class)>();
        int runStart = 0;
        MathAtomClass? currentClass = null;
        int index = 0;
        while (index < text.Length)
        {
            (int scalar, int width) = MathText.TryScalarAt(text, index);
            MathAtomClass scalarClass = ClassOfScalar(scalar);
            // A piece is cut only where the class changes; the first scalar just opens the
            // stretch. For example, "x+=1" yields "x" Ordinary, "+" Binary, "=" Relation and "1"
            // Ordinary.
            if (currentClass is { } atomClass && atomClass != scalarClass)
            {
                segments.Add((text[runStart..index], atomClass));
                runStart = index;
            }

            currentClass = scalarClass;
            index += width;
        }

        // The text is non-empty here, so a class is always set and this flushes the final stretch.
        if (currentClass is { } lastClass)
        {
            segments.Add((text[runStart..], lastClass));
        }

        return segments;
    }

    /// <summary>The ISO 31-2 atom class of one scalar.</summary>
    private static MathAtomClass ClassOfScalar(int scalar) => scalar switch
    {
        '+' or '-' or '*' or '/' or
        '±' or '∓' or '×' or '÷' or '\u22C5' or
        '⊕' or '⊗' or '∗' or '∘' or '∙' or '∧' or '∨' or '∩' or '∪'
            => MathAtomClass.Binary,
        '=' or '<' or '>' or '≤' or '≥' or '≠' or '≡' or '∈' or '∉' or '⊂' or '⊆' or '⊇' or
        '∼' or '≈' or '≅' or '∝' or '→' or '←' or '↔' or '⇒' or '⇔'
            => MathAtomClass.Relation,
        '(' or '[' or '{' or '⌊' or '⌈' or '⟨'
            => MathAtomClass.Open,
        ')' or ']' or '}' or '⌋' or '⌉' or '⟩'
            => MathAtomClass.Close,
        ',' or ';' or ':' or '!'
            => MathAtomClass.Punctuation,
        '∏' or '∑' or '∫' or '∬' or '∭' or '∮' or '⋂' or '⋃' or '⋀' or '⋁' or
        '⨀' or '⨁' or '⨂' or '\u2A0C'
            => MathAtomClass.Operator,
        _ => MathAtomClass.Ordinary,
    };

    /// <summary>
    /// The ISO atom-class rule demoting a binary operator adjoining a non-operand neighbour
    /// (TeXBook p. 442, rule 5): when <paramref name="previous"/> is null, a binary, relation,
    /// open, punctuation or operator atom, the binary renders as ordinary.
    /// </summary>
    public static MathAtomClass DemoteBinary(MathAtomClass current, MathAtomClass? previous)
    {
        if (current != MathAtomClass.Binary)
        {
            return current;
        }

        // A leading sign has no left operand. With "-x" at the start, previous is null, so '-'
        // becomes Ordinary and gets no binary spacing.
        bool nonOperand = previous is null
            or MathAtomClass.Binary
            or MathAtomClass.Relation
            or MathAtomClass.Open
            or MathAtomClass.Punctuation
            or MathAtomClass.Operator;
        return nonOperand ? MathAtomClass.Ordinary : current;
    }
}
