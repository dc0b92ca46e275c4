/*
 * Keeps a math element's property element together with its name and produces fresh copies of it
 * for serialization. When a revision is given, the copy's m:ctrlPr contents are wrapped inside the
 * revision element.
 */
using System;
using System.Linq;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content.Math;

public class MathElementProperties
{
    private IReadOnlyXElement _properties;
    private readonly XName _name;
    public XName Name => _name;

    public MathElementProperties(IReadOnlyXElement properties, XName name)
    {
        _properties = properties;
        _name = name;
    }

    public XElement ToXElement(Revision revision = null)
    {
        // No stored properties yields null, even if a revision is supplied.
        if (_properties == null)
        {
            return null;
        }

        // Edits go to a clone, so repeated calls never alter the stored properties.
        var element = _properties.Clone();
        if (revision is null)
        {
            return element;
        }

        var revisionElement = revision.ToXElement();
        var mRPr = element.GetOrCreateElementInWmlOrder(XNames.M.ctrlPr, null);
        // The existing m:ctrlPr children are detached and re-parented under the revision element,
        // which then becomes m:ctrlPr's content.
        var children = mRPr.Elements().ToList();
        children.Remove();
        revisionElement.Add(children);
        mRPr.Add(revisionElement);
        return element;
    }
}
