/*
 * Marks content that can be given a revision tag.
 */
using Lornetec.Docx.Model.Packaging;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content;

public interface IRevisionPropagator : IDocxContent
{
    DocxContent SetRevision(Revision tag);
}
