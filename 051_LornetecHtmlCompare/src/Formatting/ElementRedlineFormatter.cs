/*
 * Declares applying and removing redline formatting and restoring change type per revisable
 * element. The contravariant parameter lets a base-type formatter serve derived elements.
 */
using Lornetec.Html.Model.Elements;

namespace Lornetec.Html.Compare.Formatting;

internal interface IElementRedlineFormatter<in TElement>
    where TElement : IRevisable
{
    void ApplyRedlineFormatting(TElement element);

    void RemoveRedlineFormatting(TElement element);

    void RestoreChangeType(TElement element);
}

public enum ParagraphType
{
    Paragraph,
    OrderedListItem,
    UnorderedListItem
}
