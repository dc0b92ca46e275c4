using System.Diagnostics.CodeAnalysis;
using Lornetec.Docx.Model;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.LayoutAgnostic;

/// <summary>
/// Represents an inline math run (<c>m:oMath</c>) with its structural group identity.
/// </summary>
/// <param name="Equation">
/// The source of the math element.
/// </param>
/// <param name="GroupId">
/// Identifier of the structural comparison group this atom belongs to.
/// Atoms with the same <see cref="GroupId"/> form the comparison group.
/// </param>
internal sealed record MathAtom(
    char Char, char DiffChar, XElement RunProperties,
    XElement Equation,
    int GroupId) :
    ParagraphAtom(Char, DiffChar, RunProperties, IsDiffable: true);
