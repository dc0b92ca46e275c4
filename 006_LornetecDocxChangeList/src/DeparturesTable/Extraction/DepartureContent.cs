/*
 * Bundles the paragraphs gathered for one departure: its section reference, its body paragraphs
 * and its comments.
 */
using System.Runtime.CompilerServices;
using Lornetec.Docx.ChangeList.DeparturesTable.Models;
using Lornetec.Docx.Model;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Redline;

namespace Lornetec.Docx.ChangeList.DeparturesTable.Extraction;

internal sealed record DepartureContent(
    IReadOnlyList<Paragraph> SectionReference,
    IReadOnlyList<Paragraph> Paragraphs,
    IReadOnlyList<Paragraph> Comments);
