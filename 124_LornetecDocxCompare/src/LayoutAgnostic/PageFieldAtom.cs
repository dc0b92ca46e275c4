using System.Diagnostics.CodeAnalysis;
using Lornetec.Docx.Model;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.LayoutAgnostic;

/// <summary>
/// Represents a page field (<c>PAGE</c>, <c>NUMPAGES</c>, and similar) whose display text
/// is determined at layout time rather than stored as literal run text.
/// </summary>
/// <param name="Field">
/// The normalized instruction and cached display value of the field.
/// </param>
internal sealed record PageFieldAtom(
    char Char, char DiffChar,
    XElement RunProperties,
    PageFieldValue Field) :
    ParagraphAtom(Char, DiffChar, RunProperties, IsDiffable: true);

/// <summary>
/// The normalized form of a Word page field used for layout-agnostic comparison.
/// Two fields are considered equal when they have the same instruction and cached display value.
/// </summary>
/// <param name="Instruction">
/// Normalized instruction string, e.g. <c>PAGE \* MERGEFORMAT</c> or <c>NUMPAGES \* MERGEFORMAT</c>.
/// </param>
/// <param name="CachedResult">
/// The cached display text stored in the document, e.g. <c>"3"</c>.
/// </param>
internal sealed record PageFieldValue(
    string Instruction,
    string? CachedResult);
