/*
 * Defines a node in the content tree. A node knows its parent container and ancestors, can be
 * cloned, renders to XML for a given part, and can be edited in place by adding siblings,
 * replacing itself or removing itself.
 */
using System.Collections.Generic;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content;

public interface IDocxContent
{
    DocxContentContainer Parent { get; }
    DocxContent Clone();
    IEnumerable<XElement> ToXElement(IModelPartContext part);
    IEnumerable<IDocxContent> ElementsAfterSelf();
    IEnumerable<IDocxContent> Ancestors();
    IEnumerable<T> Ancestors<T>() where T : IDocxContent;
    void AddAfterSelf(IDocxContent content);
    void AddBeforeSelf(IDocxContent content);
    void AddBeforeSelf(IEnumerable<IDocxContent> content);
    void ReplaceWith(IDocxContent content);
    void ReplaceWith(IEnumerable<IDocxContent> content);
    void Remove();
}
