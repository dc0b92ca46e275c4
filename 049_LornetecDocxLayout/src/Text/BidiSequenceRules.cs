/*
 * Applies the per-sequence passes of bidi resolution to one isolating run sequence: weak types,
 * then bracket pairs and other neutrals, then implicit levels. Each pass walks the sequence
 * through its Indices, so characters of a sequence that spans an isolate are treated as adjacent.
 * Results go straight into the class and level arrays shared with BidiResolutionState. Original is
 * only read, to recognise characters that began as NSM after W1 has rewritten them.
 */
using System.Collections.Generic;

namespace Lornetec.Docx.Layout.Text;

internal sealed class BidiSequenceRules
{
    private BidiClass[] Types;
    private BidiClass[] Original;
    private int[] Codepoints;
    private byte[] Levels;

    public BidiSequenceRules(BidiClass[] classes, BidiClass[] original, int[] codepoints, byte[] levels)
    {
        Types = classes;
        Original = original;
        Codepoints = codepoints;
        Levels = levels;
    }

    /// <summary>
    /// Each W step is a full pass over the sequence, and later steps read the classes earlier ones
    /// wrote, so the steps cannot be reordered.
    /// </summary>
    public void ResolveWeak(BidiRunSequence seq)
    {
        int[] indices = seq.Indices;
        int length = indices.Length;
        BidiClass previous = seq.Sos;

        // W1: NSMs take the class of the previous character, unless that class is an
        // isolate initiator or PDI, in which case the NSM becomes neutral.
        for (int i = 0; i < length; ++i)
        {
            if (Types[indices[i]] == BidiClass.NSM)
            {
                Types[indices[i]] = previous is BidiClass.LRI or BidiClass.RLI or BidiClass.FSI or BidiClass.PDI ? BidiClass.ON : previous;
            }

            // previous tracks the class after any rewrite, so every NSM in a run copies the
            // character before the run.
            previous = Types[indices[i]];
        }

        // W2
        BidiClass lastStrong = seq.Sos;
        // W2 turns an EN into AN when its nearest preceding strong class, or sos, is AL.
        for (int i = 0; i < length; ++i)
        {
            BidiClass type = Types[indices[i]];
            if (type == BidiClass.EN && lastStrong == BidiClass.AL)
            {
                Types[indices[i]] = BidiClass.AN;
            }

            if (type == BidiClass.L || type == BidiClass.R || type == BidiClass.AL)
            {
                lastStrong = type;
            }
        }

        // W3
        for (int i = 0; i < length; ++i)
        {
            if (Types[indices[i]] == BidiClass.AL)
            {
                Types[indices[i]] = BidiClass.R;
            }
        }

        // W4
        for (int i = 1; i < length - 1; ++i)
        {
            // Only interior positions are checked, and before is read after any change at i - 1.
            // For example 1+2 (EN ES EN) becomes EN EN EN, and an EN CS EN or AN CS AN triple
            // gives the separator the number class.
            BidiClass current = Types[indices[i]];
            BidiClass before = Types[indices[i - 1]];
            BidiClass after = Types[indices[i + 1]];
            if (current == BidiClass.ES && before == BidiClass.EN && after == BidiClass.EN)
            {
                Types[indices[i]] = BidiClass.EN;
                continue;
            }

            if (current == BidiClass.CS && before == after && (before == BidiClass.EN || before == BidiClass.AN))
            {
                Types[indices[i]] = before;
            }
        }

        // W5
        for (int i = 0; i < length; ++i)
        {
            // W5 turns a maximal run of ET touching an EN on either side into EN, so $5 (ET EN)
            // becomes EN EN. The index then jumps to the run's end, so each run is visited once.
            if (Types[indices[i]] == BidiClass.ET)
            {
                int startET = i;
                while (i < length && Types[indices[i]] == BidiClass.ET) i++;
                int endET = i;
                bool precededByEN = startET > 0 && Types[indices[startET - 1]] == BidiClass.EN;
                bool followedByEN = endET < length && Types[indices[endET]] == BidiClass.EN;
                if (precededByEN || followedByEN)
                {
                    for (int k = startET; k < endET; ++k)
                    {
                        Types[indices[k]] = BidiClass.EN;
                    }
                }
                i = endET - 1; // compensate for for-loop increment
            }
        }

        // W6
        for (int i = 0; i < length; ++i)
        {
            BidiClass type = Types[indices[i]];
            // W6 turns the separators and terminators left after W4 and W5 into ON.
            if (type == BidiClass.ES || type == BidiClass.ET || type == BidiClass.CS)
            {
                Types[indices[i]] = BidiClass.ON;
            }
        }

        // W7
        previous = seq.Sos;
        for (int i = 0; i < length; ++i)
        {
            BidiClass type = Types[indices[i]];
            // W7 turns an EN into L when its last strong class, or sos, is L; W3 has already
            // folded AL into R, so only L and R update the context.
            if (type == BidiClass.EN && previous == BidiClass.L)
            {
                Types[indices[i]] = BidiClass.L;
            }

            if (type == BidiClass.L || type == BidiClass.R)
            {
                previous = type;
            }
        }
    }

    /// <summary>
    /// Runs N0 bracket resolution first, then N1/N2 on whatever neutrals and isolate marks are
    /// left.
    /// </summary>
    public void ResolveNeutral(BidiRunSequence seq)
    {
        ResolveBrackets(seq);

        int[] indices = seq.Indices;
        int length = indices.Length;

        // N1, N2.
        BidiClass embeddingDirection = (seq.Level & 1) == 1 ? BidiClass.R : BidiClass.L;

        for (int i = 0; i < length; ++i)
        {
            if (!BidiCategory.IsNeutralOrIsolate(Types[indices[i]]))
            {
                continue;
            }

            // Each maximal run of neutrals and isolate marks is resolved as one block, using the
            // classes just outside it, or sos/eos at the sequence edges.
            int leadingNeutrals = i;
            while (i < length && BidiCategory.IsNeutralOrIsolate(Types[indices[i]])) i++;
            int trailingNeutrals = i;

            BidiClass previous = leadingNeutrals > 0 ? NL_Context(Types[indices[leadingNeutrals - 1]]) : seq.Sos;
            BidiClass next = trailingNeutrals < length ? NL_Context(Types[indices[trailingNeutrals]]) : seq.Eos;

            // When both sides have the same strong direction the run takes it; otherwise it takes
            // the embedding direction. R ON ON EN gives R for both neutrals because EN counts as
            // R, while L ON R at an even level gives L.
            BidiClass newType = (previous == next && (previous == BidiClass.L || previous == BidiClass.R))
                ? previous
                : embeddingDirection;

            for (int k = leadingNeutrals; k < trailingNeutrals; ++k)
            {
                Types[indices[k]] = newType;
            }

            i = trailingNeutrals - 1; // compensate for for-loop increment
        }
    }

    /// <summary>Rule N0: paired bracket pairs adopt embedding or opposite strength.</summary>
    private void ResolveBrackets(BidiRunSequence seq)
    {
        // Without code points bracket identity cannot be checked, so N0 is skipped.
        if (Codepoints.Length == 0)
        {
            return;
        }

        int[] indices = seq.Indices;
        int length = indices.Length;
        BidiClass embedding = (seq.Level & 1) == 1 ? BidiClass.R : BidiClass.L;
        BidiClass opposite = embedding == BidiClass.R ? BidiClass.L : BidiClass.R;

        // Locate bracket pairs (BD16). The stack holds at most 63 open brackets.
        List<(int Canonical, int Position)> stack = new List<(int, int)>();
        List<(int OpenPosition, int ClosePosition)> pairs = new List<(int, int)>();
        // Only characters still typed ON can be brackets. An opener stores the canonical form of
        // its partner. A closer searches the stack top-down for that form, records a pair and
        // drops the matched opener and everything above it; an unmatched closer is ignored.
        // Reaching 63 open brackets stops the search, keeping the pairs found so far.
        for (int i = 0; i < length; ++i)
        {
            if (Types[indices[i]] != BidiClass.ON)
            {
                continue;
            }

            int codepoint = Codepoints[indices[i]];
            BidiBracketType bracketType = BidiData.BracketOf(codepoint, out int paired);
            if (bracketType == BidiBracketType.Open)
            {
                if (stack.Count == 63)
                {
                    break;
                }

                stack.Add((BidiData.CanonicalBracket(paired), i));
            }
            else if (bracketType == BidiBracketType.Close)
            {
                int opener = BidiData.CanonicalBracket(codepoint);
                for (int s = stack.Count - 1; s >= 0; s--)
                {
                    if (stack[s].Canonical == opener)
                    {
                        pairs.Add((stack[s].Position, i));
                        stack.RemoveRange(s, stack.Count - s);
                        break;
                    }
                }
            }
        }

        // Pairs are handled in order of opening position, so a pair resolved earlier can serve as
        // the preceding strong context of a later one.
        pairs.Sort((a, b) => a.OpenPosition.CompareTo(b.OpenPosition));

        foreach ((int openPosition, int closePosition) in pairs)
        {
            bool sawOpposite = false;
            bool sawEmbedding = false;
            // Strong content inside the pair decides the result: an embedding-direction character
            // wins at once, while opposite-direction content is only noted.
            for (int k = openPosition + 1; k < closePosition; ++k)
            {
                BidiClass strength = NL_Context(Types[indices[k]]);
                if (strength == embedding)
                {
                    sawEmbedding = true;
                    break;
                }

                if (strength == opposite)
                {
                    sawOpposite = true;
                }
            }

            BidiClass? newStrength = null;
            if (sawEmbedding)
            {
                newStrength = embedding;
            }
            else if (sawOpposite)
            {
                // Use the preceding strong context, falling back to sos: the opposite
                // direction if that context is opposite, otherwise the embedding direction.
                BidiClass established = seq.Sos;
                // Scans back within the sequence for the nearest L or R, counting EN and AN as R.
                // At an even level, R ( R ) has opposite content with R before it, so both
                // brackets become R; L ( R ) gives L.
                for (int k = openPosition - 1; k >= 0; k--)
                {
                    BidiClass strength = NL_Context(Types[indices[k]]);
                    if (strength == BidiClass.L || strength == BidiClass.R)
                    {
                        established = strength;
                        break;
                    }
                }

                newStrength = established == opposite ? opposite : embedding;
            }

            // A pair with no strong content inside stays ON and is left for N1/N2.
            if (newStrength is BidiClass applied)
            {
                Types[indices[openPosition]] = applied;
                Types[indices[closePosition]] = applied;

                SetNsmAfterBracket(indices, length, openPosition, applied);
                SetNsmAfterBracket(indices, length, closePosition, applied);
            }
        }
    }

    /// <summary>
    /// Checks Original because W1 has already replaced NSM classes by the time N0 runs.
    /// </summary>
    private void SetNsmAfterBracket(int[] indices, int length, int position, BidiClass value)
    {
        // NSMs that originally followed the bracket take its new class.
        for (int j = position + 1; j < length; j++)
        {
            if (Original[indices[j]] != BidiClass.NSM)
            {
                break;
            }

            Types[indices[j]] = value;
        }
    }

    /// <summary>N0 operates on strong L/R with EN/AN folded to R for comparison.</summary>
    private static BidiClass NL_Context(BidiClass type)
    {
        // Any class other than L, R, EN and AN comes back unchanged, so callers treat it as
        // neither direction.
        switch (type)
        {
            case BidiClass.L:
                return BidiClass.L;
            case BidiClass.R:
            case BidiClass.EN:
            case BidiClass.AN:
                return BidiClass.R;
            default:
                return type;
        }
    }

    /// <summary>
    /// Raises levels by class. At an even level, R adds 1 and AN or EN add 2, so level 0 becomes 1
    /// or 2. At an odd level, L, EN and AN add 1, so level 1 becomes 2. Each index is read and
    /// written once per sequence.
    /// </summary>
    public void ResolveImplicit(BidiRunSequence seq)
    {
        foreach (int i in seq.Indices)
        {
            byte level = Levels[i];
            BidiClass type = Types[i];
            if ((level & 1) == 0)
            {
                // I1: even level
                if (type == BidiClass.R)
                    Levels[i] = (byte)(level + 1);
                else if (type == BidiClass.AN || type == BidiClass.EN)
                    Levels[i] = (byte)(level + 2);
            }
            else
            {
                // I2: odd level
                if (type == BidiClass.L || type == BidiClass.EN || type == BidiClass.AN)
                    Levels[i] = (byte)(level + 1);
            }
        }
    }
}
