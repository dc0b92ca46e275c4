using System.Collections.Generic;
using System.Xml.Linq;

namespace Lornetec.Docx.ChangeList.DeparturesTable.Models;

/// <summary>
/// A single changelist row as markup: the section reference, the paragraphs and the comments
/// as XML elements, plus the page it belongs to.
/// </summary>
public sealed record HtmlDeparture(IReadOnlyList<XElement>? SectionReference, IReadOnlyList<XElement> Paragraphs,
    IReadOnlyList<XElement> Comments, int Page = 0);
