using System.Diagnostics.CodeAnalysis;
using Lornetec.Docx.Model;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.LayoutAgnostic;

/// <summary>
/// Represents a break in a paragraph (a <c>w:br</c> or <c>w:cr</c> element).
/// </summary>
internal sealed record BreakAtom(
    char Char, char DiffChar,
    XElement RunProperties, XElement Break) :
    ParagraphAtom(Char, DiffChar, RunProperties, IsDiffable: true);
