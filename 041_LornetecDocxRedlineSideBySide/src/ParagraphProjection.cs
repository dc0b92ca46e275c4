namespace Lornetec.Docx.RedlineSideBySide;
/// <summary>One paragraph of a side's document, with the text its audit recorded and the text placed for it in
/// the emitted document.</summary>
/// <param name="ParaId">The <c>w14:paraId</c> the projection keys on; absent when the paragraph carries none.</param>
/// <param name="SourceText">The text the audit recorded for this paragraph.</param>
/// <param name="PieceText">The text actually present in the emitted document for this paragraph.</param>
/// <param name="PieceCount">How many emitted paragraphs this one projected to.</param>
/// <param name="Outcome">The rewriter's own per-paragraph account of what the projection placed.</param>
/// <param name="ChangedChars">How many characters a depth-1 ChangeList entry marks changed inside this paragraph.</param>
/// <param name="PlacedChangedChars">The part of <see cref="ChangedChars"/> that the rewritten document actually
/// carries.</param>
internal sealed record ParagraphProjection(string? ParaId, string SourceText,
    string PieceText, int PieceCount, AlignmentOutcome Outcome, int ChangedChars, int PlacedChangedChars);
