namespace Lornetec.Bind.Pii;

/// <param name="Id">The vocabulary index the model's embedding matrix is keyed by.</param>
/// <param name="Start">Inclusive character offset into the source text, in code points.</param>
/// <param name="End">Exclusive character offset into the source text, in code points.</param>
/// <param name="Continues">
/// True when this token attaches to the previous one with no space between
/// them.
/// </param>
public readonly record struct WordPieceToken(
    int Id,
    int Start,
    int End,
    bool Continues = false);
