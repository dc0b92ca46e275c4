/*
 * Computes a bidirectional embedding level for every character of one paragraph from its bidi
 * classes. Resolve runs the explicit-level pass over the whole paragraph and splits the characters
 * into isolating run sequences. It then hands each sequence to BidiSequenceRules for the weak,
 * neutral and implicit passes, in that order. Finally, characters removed by X9 take the level of
 * a kept neighbour. The caller's class array and Levels are shared with BidiSequenceRules and
 * rewritten in place, while a cloned copy keeps the input classes for isolate pairing and X9
 * checks.
 */
using System.Collections.Generic;

// Bidirectional embedding level resolution.
namespace Lornetec.Docx.Layout.Text;

internal sealed class BidiResolutionState
{
    /// <summary>
    /// The caller's array itself is kept here, so overrides and the later passes rewrite the
    /// classes the caller passed in.
    /// </summary>
    private readonly BidiClass[] Current;
    /// <summary>
    /// Snapshot taken before any rewriting, because isolate matching, X9 removal checks and NSM
    /// detection must see the classes as given.
    /// </summary>
    private readonly BidiClass[] Original;
    private readonly int[] Codepoints;
    private readonly int Length;
    private readonly byte ParagraphLevel;

    public byte[] Levels { get; }

    public BidiResolutionState(BidiClass[] classes, System.ReadOnlySpan<int> codepoints, sbyte paragraphLevel)
    {
        Current = classes;
        Original = (BidiClass[])classes.Clone();
        Length = classes.Length;
        Levels = new byte[Length];
        // Code points are kept only when they line up one-to-one with the classes; otherwise an
        // empty array is stored and bracket pairing (N0) is skipped.
        Codepoints = codepoints.Length == Length ? codepoints.ToArray() : System.Array.Empty<int>();
        // A non-negative requested level is reduced to 0 or 1, so 2 becomes 1. A negative one
        // means detect it from the first strong character outside isolates, defaulting to 0.
        ParagraphLevel = paragraphLevel >= 0 ? (byte)(paragraphLevel > 0 ? 1 : 0) : FirstStrongLevel(0, Length);
    }

    /// <summary>
    /// The order matters. Sequences are built from the levels the explicit pass writes, and the
    /// whitespace pass runs last so that removed characters copy final, implicit-resolved levels.
    /// An empty paragraph returns at once with an empty Levels.
    /// </summary>
    public void Resolve()
    {
        if (Length == 0)
        {
            return;
        }

        ExplicitLevels();
        List<BidiRunSequence> sequences = BuildSequences();
        BidiSequenceRules rules = new(Current, Original, Codepoints, Levels);

        foreach (BidiRunSequence sequence in sequences)
        {
            rules.ResolveWeak(sequence);
            rules.ResolveNeutral(sequence);
            rules.ResolveImplicit(sequence);
        }

        ResolveWhitespaceLevels();
    }

    /// <summary>
    /// Returns 0 for the first L, or 1 for the first R or AL, found in [start, end) at isolate
    /// depth zero, and 0 when there is none. Characters between an isolate initiator and its PDI
    /// are skipped, and a PDI with no open isolate is ignored rather than driving the depth
    /// negative.
    /// </summary>
    private byte FirstStrongLevel(int start, int end)
    {
        int nested = 0;
        for (int i = start; i < end; i++)
        {
            BidiClass cls = Current[i];
            if (BidiCategory.IsIsolateInitiator(cls))
            {
                nested++;
            }
            else if (cls == BidiClass.PDI)
            {
                if (nested > 0)
                {
                    nested--;
                }
            }
            else if (nested == 0)
            {
                if (cls == BidiClass.L)
                {
                    return 0;
                }
                if (cls is BidiClass.R or BidiClass.AL)
                {
                    return 1;
                }
            }
        }

        return 0;
    }

    /// <summary>
    /// One entry of the directional status stack: the embedding level, the forced class (ON stands
    /// for no override), and whether an isolate initiator pushed it, which PDI uses to know how far
    /// to pop.
    /// </summary>
    private readonly struct Directional
    {
        public readonly byte Level;
        public readonly BidiClass Override;
        public readonly bool IsolateInitiator;

        public Directional(byte level, BidiClass overrideClass, bool isolateInitiator)
        {
            Level = level;
            Override = overrideClass;
            IsolateInitiator = isolateInitiator;
        }
    }

    /// <summary>
    /// Applies embeddings, overrides and isolates in one left-to-right pass over a stack seeded
    /// with the paragraph level. A push is refused when the next level would exceed 125 or any
    /// overflow is pending. overflowIsolate and overflowEmbedding count refused pushes, so later
    /// PDI and PDF characters cancel those before popping real entries.
    /// </summary>
    private void ExplicitLevels()
    {
        Stack<Directional> stack = new();
        stack.Push(new Directional(ParagraphLevel, BidiClass.ON, false));

        int overflowIsolate = 0;
        int overflowEmbedding = 0;
        int validIsolate = 0;

        for (int i = 0; i < Length; i++)
        {
            BidiClass cls = Current[i];
            switch (cls)
            {
                case BidiClass.RLE:
                case BidiClass.LRE:
                case BidiClass.RLO:
                case BidiClass.LRO:
                    {
                        Directional top = stack.Peek();
                        // The embedding initiator keeps the outer level; since X9 removes it,
                        // ResolveWhitespaceLevels overwrites this later.
                        Levels[i] = top.Level;
                        // RLE at level 0 gives NextOdd(0) = 1; LRE at level 1 gives NextEven(1) =
                        // 2.
                        int next = cls is BidiClass.RLE or BidiClass.RLO ? NextOdd(top.Level) : NextEven(top.Level);
                        if (next <= 125 && overflowIsolate == 0 && overflowEmbedding == 0)
                        {
                            BidiClass over = cls == BidiClass.LRO ? BidiClass.L : cls == BidiClass.RLO ? BidiClass.R : BidiClass.ON;
                            stack.Push(new Directional((byte)next, over, false));
                        }
                        else if (overflowIsolate == 0)
                        {
                            overflowEmbedding++;
                        }

                        break;
                    }

                case BidiClass.RLI:
                case BidiClass.LRI:
                case BidiClass.FSI:
                    {
                        Directional top = stack.Peek();
                        // The initiator takes the outer level and any override in force, which
                        // puts it at the same level as its matching PDI.
                        Levels[i] = top.Level;
                        if (top.Override != BidiClass.ON)
                        {
                            Current[i] = top.Override;
                        }

                        bool rtl = cls == BidiClass.RLI;
                        if (cls == BidiClass.FSI)
                        {
                            // FSI looks ahead to its matching PDI, or the paragraph end, and goes
                            // right-to-left only when the first strong character there is R or AL.
                            rtl = FirstStrongLevel(i + 1, MatchingPdi(i)) == 1;
                        }

                        int next = rtl ? NextOdd(top.Level) : NextEven(top.Level);
                        if (next <= 125 && overflowIsolate == 0 && overflowEmbedding == 0)
                        {
                            validIsolate++;
                            stack.Push(new Directional((byte)next, BidiClass.ON, true));
                        }
                        else
                        {
                            overflowIsolate++;
                        }

                        break;
                    }

                case BidiClass.PDI:
                    {
                        // A PDI matching a refused isolate only decrements the counter; a PDI with
                        // no open isolate pops nothing.
                        if (overflowIsolate > 0)
                        {
                            overflowIsolate--;
                        }
                        else if (validIsolate > 0)
                        {
                            // Closing a valid isolate discards any embedding overflow counted
                            // inside it.
                            overflowEmbedding = 0;
                            // Close embeddings opened inside the isolate before popping it.
                            while (!stack.Peek().IsolateInitiator)
                            {
                                stack.Pop();
                            }
                            stack.Pop();
                            validIsolate--;
                        }

                        // This is read after popping, so a PDI gets the level outside its isolate,
                        // the same as its initiator.
                        Directional top = stack.Peek();
                        Levels[i] = top.Level;
                        if (top.Override != BidiClass.ON)
                        {
                            Current[i] = top.Override;
                        }

                        break;
                    }

                case BidiClass.PDF:
                    {
                        Directional top = stack.Peek();
                        Levels[i] = top.Level;
                        // While an isolate overflow is open, PDF has no effect on the stack.
                        if (overflowIsolate > 0)
                        {
                            break;
                        }
                        // A PDF first cancels a refused embedding. Otherwise it pops only an
                        // embedding entry, never an isolate entry or the base paragraph entry.
                        if (overflowEmbedding > 0)
                        {
                            overflowEmbedding--;
                        }
                        else if (!top.IsolateInitiator && stack.Count >= 2)
                        {
                            stack.Pop();
                        }

                        break;
                    }

                case BidiClass.B:
                    // Paragraph separators always take the paragraph level, whatever the stack
                    // holds.
                    Levels[i] = ParagraphLevel;
                    break;

                case BidiClass.BN:
                    // BN takes the current level but is never overridden.
                    Levels[i] = stack.Peek().Level;
                    break;

                default:
                    {
                        Directional top = stack.Peek();
                        Levels[i] = top.Level;
                        if (top.Override != BidiClass.ON)
                        {
                            Current[i] = top.Override;
                        }

                        break;
                    }
            }
        }
    }

    /// <summary>
    /// Returns the smallest odd level above the given one: 0 gives 1, 1 gives 3, 2 gives 3.
    /// </summary>
    private static int NextOdd(int level)
    {
        return (level + 1) | 1;
    }

    /// <summary>
    /// Returns the smallest even level above the given one: 0 gives 2, 1 gives 2, 2 gives 4.
    /// </summary>
    private static int NextEven(int level)
    {
        return (level + 2) & ~1;
    }

    /// <summary>
    /// Scans Original after start, counting nested isolate initiators. It returns the index of the
    /// PDI that brings the depth to zero, or Length when the isolate is never closed.
    /// </summary>
    private int MatchingPdi(int start)
    {
        int depth = 1;
        for (int i = start + 1; i < Length; i++)
        {
            BidiClass cls = Original[i];
            if (BidiCategory.IsIsolateInitiator(cls))
            {
                depth++;
            }
            else if (cls == BidiClass.PDI)
            {
                depth--;
                if (depth == 0)
                {
                    return i;
                }
            }
        }

        return Length;
    }

    /// <summary>
    /// Groups characters that survive X9 into level runs, then chains runs across isolates. Removed
    /// characters are skipped, so two kept characters separated only by removed ones share a run
    /// when their levels match.
    /// </summary>
    private List<BidiRunSequence> BuildSequences()
    {
        List<int> kept = new(Length);
        for (int i = 0; i < Length; i++)
        {
            if (!BidiCategory.IsRemovedByX9(Original[i]))
            {
                kept.Add(i);
            }
        }

        List<BidiRunSequence> sequences = new();
        if (kept.Count == 0)
        {
            return sequences;
        }

        List<List<int>> runs = new();
        List<int> current = new() { kept[0] };
        for (int i = 1; i < kept.Count; i++)
        {
            int index = kept[i];
            // A run continues while the level equals that of its last kept character.
            if (Levels[index] == Levels[current[current.Count - 1]])
            {
                current.Add(index);
            }
            else
            {
                runs.Add(current);
                current = new List<int> { index };
            }
        }
        runs.Add(current);

        // Pairs isolate initiators with PDIs using a stack over kept characters. An unmatched PDI
        // stays unpaired, and an initiator that is never closed gets no entry in isolateEnd.
        Dictionary<int, int> isolateEnd = new();
        Dictionary<int, int> matchingInitiator = new();
        Stack<int> open = new();
        foreach (int index in kept)
        {
            BidiClass cls = Original[index];
            if (BidiCategory.IsIsolateInitiator(cls))
            {
                open.Push(index);
            }
            else if (cls == BidiClass.PDI && open.Count > 0)
            {
                int initiator = open.Pop();
                isolateEnd[initiator] = index;
                matchingInitiator[index] = initiator;
            }
        }

        // Maps each run's first index to its run number, so a matched PDI can be found as the
        // start of the run that continues a sequence.
        Dictionary<int, int> runByStart = new();
        for (int i = 0; i < runs.Count; i++)
        {
            runByStart[runs[i][0]] = i;
        }

        bool[] consumed = new bool[runs.Count];
        for (int start = 0; start < runs.Count; start++)
        {
            if (consumed[start])
            {
                continue;
            }

            int first = runs[start][0];
            // A matching PDI never starts a sequence; it joins the one it closes.
            if (Original[first] == BidiClass.PDI && matchingInitiator.ContainsKey(first))
            {
                continue;
            }

            List<int> indices = new();
            int r = start;
            // Follows the chain: while the current run ends in an initiator whose PDI starts a
            // run, that run is appended and marked consumed. For a LRI b PDI c at levels
            // 0,0,2,0,0, all kept, the runs are [a LRI], [b] and [PDI c]; the first and third form
            // one sequence.
            while (true)
            {
                consumed[r] = true;
                indices.AddRange(runs[r]);

                List<int> run = runs[r];
                int last = run[run.Count - 1];
                if (!BidiCategory.IsIsolateInitiator(Original[last]) || !isolateEnd.TryGetValue(last, out int end))
                {
                    break;
                }
                if (!runByStart.TryGetValue(end, out int next))
                {
                    break;
                }
                r = next;
            }

            // The sequence level is taken from its first character.
            byte level = Levels[indices[0]];
            (BidiClass sos, BidiClass eos) = SosEos(indices, level);
            sequences.Add(new BidiRunSequence { Indices = indices.ToArray(), Level = level, Sos = sos, Eos = eos });
        }

        return sequences;
    }

    /// <summary>
    /// sos and eos come from the higher of the sequence level and the nearest kept neighbour's
    /// level, or the paragraph level at the edges; odd gives R, even gives L. For a level-1
    /// sequence preceded by level 0, max(1, 0) = 1, so sos is R.
    /// </summary>
    private (BidiClass Sos, BidiClass Eos) SosEos(List<int> indices, byte level)
    {
        int first = indices[0];
        int last = indices[indices.Count - 1];

        byte previous = ParagraphLevel;
        for (int i = first - 1; i >= 0; i--)
        {
            if (!BidiCategory.IsRemovedByX9(Original[i]))
            {
                previous = Levels[i];
                break;
            }
        }

        byte next;
        // A sequence ending in an isolate initiator with no matching PDI compares against the
        // paragraph level instead of the following characters.
        if (BidiCategory.IsIsolateInitiator(Original[last]) && MatchingPdi(last) == Length)
        {
            next = ParagraphLevel;
        }
        else
        {
            next = ParagraphLevel;
            for (int i = last + 1; i < Length; i++)
            {
                if (!BidiCategory.IsRemovedByX9(Original[i]))
                {
                    next = Levels[i];
                    break;
                }
            }
        }

        BidiClass sos = (System.Math.Max(level, previous) & 1) == 1 ? BidiClass.R : BidiClass.L;
        BidiClass eos = (System.Math.Max(level, next) & 1) == 1 ? BidiClass.R : BidiClass.L;

        return (sos, eos);
    }

    /// <summary>
    /// Gives each X9-removed character the level of the nearest kept character before it, or the
    /// paragraph level when none precedes it. Levels 1, removed, removed, 2 become 1, 1, 1, 2.
    /// </summary>
    private void ResolveWhitespaceLevels()
    {
        byte lastLevel = ParagraphLevel;
        for (int i = 0; i < Length; i++)
        {
            if (BidiCategory.IsRemovedByX9(Original[i]))
            {
                Levels[i] = lastLevel;
            }
            else
            {
                lastLevel = Levels[i];
            }
        }
    }
}
