/*
 * Adds an optional custom insert or delete mark to revisable content.
 */
using Lornetec.Docx.Model.Packaging;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content;

public interface ICustomRevisable : IRevisable
{
    CustomRevision? CustomRevision { get; set; }
    DocxContent SetCustomRevision(CustomRevision? tag);
}
