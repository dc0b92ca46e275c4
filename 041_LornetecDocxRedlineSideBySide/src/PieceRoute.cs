/*
 * Callback type that maps a revision part and source paragraph id to a string.
 */
namespace Lornetec.Docx.RedlineSideBySide;

internal delegate string PieceRoute(string revisionPart, string sourceParaId);
