using Lornetec.Html.Compare.Formatting;
using Lornetec.Html.Model;
using Lornetec.Html.Model.Elements;
using Lornetec.Html.Model.Lists;
using Lornetec.Utilities.NetStandard.Extensions;

using global::System.Collections.Generic;
using global::System.Linq;

namespace Lornetec.Html.Compare.AcceptReject;

/// <summary>
/// Converts list state to a persistent document format that can be edited.
/// </summary>
internal sealed class EditorRedlineLists
{
    // We record the ordinals of all removed list items so they can
    // be restored as the start of an ordered list if needed.
    private readonly Dictionary<HtmlParagraph, int> _removedItemOrdinals = new Dictionary<HtmlParagraph, int>();

    // Paragraphs whose list identity was minted from an explicit list id attribute
    private readonly HashSet<HtmlParagraph> _mintedLists = new HashSet<HtmlParagraph>();

    /// <summary>
    /// Converts and restores the computed result list state to a valid output
    /// document format *without* any redline information.
    /// </summary>
    public ListConversionUnits Restore(HtmlDocument document)
    {
        // Convert minted lists to real lists
        ExportListIdentifiers( document );

        // Convert orphan list elements and mint needed ids
        ImportRootList( document.Body );

        // This has to run after both id passes, so every list item already has its final list
        // identity, and before marker assignment.
        ListConversionUnits result = ListConversionUnits.Compute( document );

        // Ensure list markers are unique and consistent
        ContainerListNumbering.AssignMarkers( document.Body );

        // Convert others to something not a list
        foreach (HtmlParagraph item in
            document.Body.Descendants<HtmlParagraph>()
                // In case any li remains
                .Where( p => p.TagName == "li" )
                .ToList() )
        {
            // Only items that ListConversionUnits kept stay real list items. Every other li loses
            // its list properties.
            if (!result.Contains( item ))
            {
                // The ordinal must be read before the marker is replaced below, because the null
                // marker no longer carries the index. FindOrdinal later reads this value to
                // restore an ordered list's start.
                _removedItemOrdinals[item] = item.ListMarker.Index;

                // If the paragraph does not get added to a <ul> to convert it
                // to a list, the only way we can represent the output
                // again as a list is to drop the properties.
                item.ListMarker = new NullListMarker();
                continue;
            }

            // If they are still in the document they are lists
            // but not including the style (tightly coupled to legacy model)
            item.Attributes[ "data-list" ] = item.ListMarker is OrderedListMarker
                ? "ordered"
                : "unordered";
            item.Attributes[ "data-level" ] = item.ListMarker.Level
                .ToString( System.Globalization.CultureInfo.InvariantCulture );
        }

        return result;
    }

    /// <summary>
    /// Undo the conversion and the minting of list identity.
    /// </summary>
    public void UnwrapConverted( HtmlDocument document )
    {
        // The list is copied first because unwrapping changes the tree while it is being walked.
        foreach (HtmlContainer item in
            document.Body.Descendants<IListContainer>()
                .Cast<HtmlContainer>()
                .ToList() )
        {
            // Nested list containers are handled by the recursion in UnwrapOne on their top-level
            // ancestor.
            if (item.Parent is IListContainer)
            {
                continue;
            }

            UnwrapOne( item );
        }
    }

    private void ExportListIdentifiers( HtmlDocument document )
    {
        // Don't add multiple ids for a single list.
        var ids = new Dictionary<string, ListId>( System.StringComparer.Ordinal );

        // Process all attributes of all reachable elements to irrespective of
        // placement (could be in paragraphs but also in table cells)
        foreach (HtmlElement element in document.Body.Descendants().ToList() )
        {
            // Try to remove the attribute first so it does not accidentally
            // be circulated in the output as this is not a valid HTML attribute
            string regId = element.Attributes[ "data-list-id" ];
            if (regId.IsNullOrEmpty())
            {
                continue;
            }

            // The attribute is removed from every element that has it, including elements that are
            // not paragraphs and never get a list id.
            element.Attributes.Remove( "data-list-id" );

            // The output element needs to be a real but modified list so this
            // is all we handle as an "interesting" position for this attribute.
            if (element is not HtmlParagraph paragraph)
            {
                continue;
            }

            // Get existing item or mint a new one
            if (!ids.TryGetValue( regId, out ListId listId ))
            {
                // Equal id strings, compared ordinally, share one minted ListId, so separated
                // paragraphs join the same list.
                ids[ regId ] = listId = ListId.Mint();
            }

            paragraph.ListId = listId;
            _mintedLists.Add( paragraph );
        }
    }

    private void ImportRootList( HtmlContainer body )
    {
        // Handle automatic orphan list element collection.
        // The current automatic list is kept across the elements.
        ListId? listId = null;

        foreach (HtmlElement element in
            body.Descendants(
                    p => p is not HtmlTable ) // avoid <li> inside table cell
                .ToList() )
        {
            // Top-level list containers are imported as a whole
            if (element is HtmlContainer container && container is IListContainer &&
                !container.Ancestors<IListContainer>().Any())
            {
                // The returned id is carried forward, so orphan paragraphs right after a top-level
                // list continue that list unless it contained minted items.
                listId = ImportRootList( container, listId );
                continue;
            }

            // Paragraphs with <li> are already part of a list
            if (element is HtmlParagraph { TagName: "li" })
            {
                continue;
            }

            if (element is HtmlParagraph paragraph && IsOrphanedListItem( paragraph ))
            {
                // Skip minted lists
                if (_mintedLists.Contains( paragraph ))
                {
                    // A minted paragraph ends the current automatic list, so later orphans receive
                    // a fresh id.
                    listId = null; // except drop temporary state list
                    continue;
                }

                // Mint an automatic list on the <HtmlParagraph>
                listId ??= ListId.Mint();
                paragraph.ListId = listId;
                continue;
            }

            // Descend into table cells
            if (element is HtmlTable table)
            {
                foreach (HtmlTableCell cell in
                    table.Descendants( p => p is not HtmlTable ).OfType<HtmlTableCell>().ToList() )
                {
                    ImportRootList( cell );
                }

                // Cells are processed with their own automatic state, and a table always ends the
                // automatic list around it.
                listId = null;
                continue;
            }

            // All block containers and block elements auto
            // lists are ended at the first real paragraph
            if (element is IBlockContent)
            {
                // Any other block breaks adjacency, so the next orphan starts a new list.
                listId = null;
                continue;
            }

            // Any other inline content is ignored
        }
    }

    private ListId? ImportRootList( HtmlContainer container, ListId? listId )
    {
        // Identify all list items in this container recursively
        List<HtmlParagraph> items = container.DescendantsAndSelf()
            .OfType<HtmlParagraph>()
            .Where( p => p.TagName == "li" )
            .ToList();

        if (items.Count == 0)
        {
            // A container without list items leaves the running automatic list unchanged.
            return listId;
        }

        // Items with minted list identity determine the lists of the others
        if (items.Any( _mintedLists.Contains ))
        {
            // When minted items are present, they decide the lists of all items here, and the
            // automatic list is not continued past this container.
            ImportRootList( items );

            // Drop state
            return null;
        }

        // No minted items are in the container, so continue the
        // current automatic list or create a new one
        listId ??= ListId.Mint();

        // All list items in the container receive the same list id
        foreach (HtmlParagraph paragraph in items)
        {
            // The items share the carried id, which joins them with orphan paragraphs that came
            // before this container.
            paragraph.ListId = listId;
        }

        return listId;
    }

    private void ImportRootList( IReadOnlyList<HtmlParagraph> items )
    {
        var list = (ListId?) null;

        for (var i = 0; i < items.Count; i++)
        {
            // A minted item sets the list for the items that follow it
            if (_mintedLists.Contains( items[i] ))
            {
                list = items[i].ListId;
                continue;
            }

            // Before the first minted item, use the list of the next minted item
            items[i].ListId = list ?? items.Skip( i ).First( _mintedLists.Contains ).ListId;
        }
    }

    /// <summary>
    /// A "data-list-before" value of "none" means the paragraph was not a list item before the
    /// change, so it alone does not count.
    /// </summary>
    private static bool IsOrphanedListItem( HtmlParagraph paragraph )
    {
        // A paragraph is a list item if it carries list information
        // or had list information before the change
        return paragraph.Attributes[ "data-list" ] is not null ||
            paragraph.Attributes[ "data-list-before" ] is not (null or "none");
    }

    private int? FindOrdinal( IReadOnlyList<HtmlElement> items, int candidateIndex )
    {
        for (var i = candidateIndex; i < items.Count; i++)
        {
            if (items[i] is not HtmlParagraph paragraph)
            {
                continue;
            }

            // Ordinals behind a plain paragraph belong to a later container, so they must not be
            // used as this container's start.
            if (paragraph.TagName == "p")
            {
                // A plain paragraph ends the search
                return null;
            }

            if (_removedItemOrdinals.TryGetValue( paragraph, out int existing ))
            {
                return existing;
            }
        }

        return null;
    }

    private void UnwrapOne( HtmlContainer container )
    {
        // Handle all nested list containers first
        foreach (HtmlContainer child in
                container.Elements().OfType<IListContainer>().Cast<HtmlContainer>().ToList())
        {
            this.UnwrapOne( child );
        }

        List<HtmlElement> elements = container.Elements().ToList();

        // Only containers that hold a plain paragraph are split. A container of list items alone
        // stays as it is.
        if (!elements.OfType<HtmlParagraph>().Any( p => p.TagName == "p" ))
        {
            // Nothing to unwrap
            return;
        }

        // Remove them entirely to be able to build a new hierarchy below
        elements.Remove();

        // Successive list elements are added to the same implicit container,
        // which is a copy of the original container.
        HtmlContainer? implicitContainer = null;

        for (var i = 0; i < elements.Count; i++)
        {
            HtmlElement element = elements[i];

            if (element is not HtmlParagraph { TagName: "p" })
            {
                if (implicitContainer is null)
                {
                    // No list container to reuse, make a similar container
                    implicitContainer = container.CloneWithoutChildren();
                    // New containers and moved paragraphs are all inserted before the original
                    // container, which is removed at the end. This keeps the document order
                    // intact.
                    container.AddBeforeSelf( implicitContainer );

                    // Output ordered list can have a start attribute that must
                    // be set if recorded.
                    if (implicitContainer is HtmlOrderedList)
                    {
                        // The search starts at the element that opens this container and stops at
                        // the next plain paragraph. For [p, li removed as 3, li], the new ordered
                        // list gets start="3".
                        int? start = this.FindOrdinal( elements, i );
                        if (start is { } number)
                        {
                            implicitContainer.Attributes[ "start" ] =
                                number.ToString( System.Globalization.CultureInfo.InvariantCulture );
                        }
                    }
                }

                implicitContainer.Add( element );
                continue;
            }

            // Plain paragraphs are moved out of the list
            container.AddBeforeSelf( element );

            // List elements after a plain paragraph start a new container
            implicitContainer = null;
        }

        container.Remove();
    }
}
