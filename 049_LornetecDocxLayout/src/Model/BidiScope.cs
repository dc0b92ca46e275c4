/*
 * Holds one level of bidirectional text state, linked to its enclosing scope through Parent.
 */
namespace Lornetec.Docx.Layout.Model;

public sealed record BidiScope(bool Override, bool Rtl, BidiScope? Parent);
