using System.Diagnostics.CodeAnalysis;
using Lornetec.Docx.Model;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.LayoutAgnostic;

/// <summary>
/// Represents a symbol character in the paragraph (a <c>w:sym</c> element).
/// </summary>
internal sealed record SymbolAtom(
    char Char, char DiffChar,
    XElement RunProperties, XElement Symbol) :
    ParagraphAtom(Char, DiffChar, RunProperties, IsDiffable: true);
