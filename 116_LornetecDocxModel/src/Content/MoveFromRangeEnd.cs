using Lornetec.Docx.Model.Ids;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content;

/// <summary>
/// moveFromRangeEnd is described in ECMA-376 2nd Ed Part 4.
/// It formats as follows - 
/// moveFromRangeEnd (Move-Source Range Container End)
/// This element specifies the end of a range of contiguous paragraphs containing runs which were previously moved from another portion of the document. It contains an ID only.
/// </summary>
public class MoveFromRangeEnd : DocxContent, IBlockContent
{
    /// <summary>
    /// The id is fixed at construction. It pairs this end marker with a start marker of the same
    /// id.
    /// </summary>
    private readonly MoveRangeId id;

    public MoveFromRangeEnd(MoveRangeId id)
    {
        this.id = id;
    }

    public MoveRangeId Id => id;

    /// <summary>
    /// The clone is a new marker with the same id, so both copies still close the same range.
    /// </summary>
    public override DocxContent Clone() => new MoveFromRangeEnd(Id);

    public override IEnumerable<XElement> ToXElement(IModelPartContext part)
    {
        // The element carries only the id attribute.
        var element = new XElement(XNames.W.moveFromRangeEnd, new XAttribute(XNames.W.id, Id));
        yield return element;
    }
}
