using System.Collections.Generic;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Text;

/// <summary>
/// The persisted alignment between two versions of a base text.
/// </summary>
/// <remarks>
/// Interpretation: positions `[OldStart, OldStart+Length)` in the old text and
/// `[NewStart, NewStart+Length)` in the new text carry the same run of
/// characters. Positions outside any block are treated per the
/// <see cref="BlockKind"/> of the preceding (or, for leading content, the
/// following) block.
/// </remarks>
public sealed record TextAlignment(
    string OldTextHash,
    string NewTextHash,
    string AlignerVersion,
    IReadOnlyList<AlignedBlock> Blocks);

/// <summary>
/// One run shared by both texts, with a single Length for both sides. With OldStart 10, NewStart 14
/// and Length 5, old position 12 maps to new 16.
/// </summary>
public readonly record struct AlignedBlock(
    int OldStart,
    int NewStart,
    int Length,
    BlockKind Kind);
