namespace Lornetec.Docx.Rendering.Painting;

/// <summary>
/// Whether the block before and the block after a paragraph carry the same border and shading
/// set, so the shared edges between them are drawn once.
/// </summary>
internal readonly record struct BlockNeighbours(bool PreviousSame, bool NextSame);
