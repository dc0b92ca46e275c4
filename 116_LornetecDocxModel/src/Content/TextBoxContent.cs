/*
 * Container of block content rendered as w:txbxContent, with each child's XML appended in order.
 */
using System.Linq;
using System.Collections.Generic;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content;

public class TextBoxContent : DocxContentContainer
{
    public TextBoxContent ()
    {
    }
    
    public TextBoxContent(IEnumerable<IBlockContent> content) : this()
    {
        Add(content);
    }

    /// <summary>
    /// Passes the current children to the new container's constructor; Cast throws if any child is
    /// not IBlockContent.
    /// </summary>
    public override DocxContent Clone() => new TextBoxContent(Elements().Cast<IBlockContent>());

    public override DocxContentContainer CloneWithoutChildren() => new TextBoxContent();

    public override IEnumerable<XElement> ToXElement(IModelPartContext part)
    {
        var content = (
            from e in Elements()
            from xe in e.ToXElement(part)
            select (object) xe).ToArray();

        yield return new XElement (
            XNames.W.txbxContent, 
            content
        );
    }
}
