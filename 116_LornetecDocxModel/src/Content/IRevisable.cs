/*
 * Marks content that exposes its own revision and can take one.
 */
using Lornetec.Docx.Model.Packaging;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content;

public interface IRevisable : IRevisionPropagator
{
    Revision Revision { get; }
}
