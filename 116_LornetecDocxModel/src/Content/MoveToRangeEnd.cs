using Lornetec.Docx.Model.Ids;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content;

/// <summary>
/// moveToRangeEnd is described in ECMA-376 2nd Ed Part 4.
/// It formats as follows - 
/// moveToRangeEnd (End of Move Destination Range Location)
/// This empty element specifies the end of a range of contiguous paragraphs containing runs which were previously moved from another portion of the document.
/// </summary>
public class MoveToRangeEnd : DocxContent, IBlockContent
{
    /// <summary>
    /// The id is fixed at construction. It pairs this end marker with the matching destination
    /// start.
    /// </summary>
    private readonly MoveRangeId id;

    public MoveToRangeEnd(MoveRangeId id)
    {
        this.id = id;
    }

    public MoveRangeId Id => id;

    /// <summary>
    /// The clone keeps the same id, so it still closes the same destination range.
    /// </summary>
    public override DocxContent Clone() => new MoveToRangeEnd(Id);

    public override IEnumerable<XElement> ToXElement(IModelPartContext part)
    {
        // Only the id attribute is written.
        var element = new XElement(XNames.W.moveToRangeEnd, new XAttribute(XNames.W.id, Id));
        yield return element;
    }
}
