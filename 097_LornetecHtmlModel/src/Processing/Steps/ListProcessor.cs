/*
 * Turns runs of list-item paragraphs into list elements; Preprocess does nothing. Paragraphs
 * tagged li are grouped into runs, each run moves into a new ol or ul whose kind, start and type
 * come from the first item's marker, and that list may be wrapped in outer lists built from the
 * marker's level context.
 */
using System.Globalization;
using System.Linq;
using Lornetec.Html.Model.Converters;
using Lornetec.Html.Model.Elements;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Html.Model.Processing.Steps;

internal class ListProcessor : IProcessingStep
{
    public void Preprocess(HtmlDocument document) { }

    public void Postprocess(HtmlDocument document)
    {
        foreach (var group in document.Body.Descendants<HtmlParagraph>().Where(d => d?.TagName == "li").ToList()
                     .GroupAdjacent(AdjacentAndSameLevel))
        {
            var first = group[0];
            HtmlContainer container;

            HtmlContainer listContainer = first.ListMarker switch
            {
                OrderedListMarker => new HtmlOrderedList(),
                UnorderedListMarker => new HtmlUnorderedList(),
                _ => throw new InvalidCaseException(first.ListMarker)
            };
            
            // A first marker with index 3 gives start="3"; margins are zeroed on this list and
            // every wrapper.
            listContainer.Attributes["start"] = first.ListMarker.Index.ToString(CultureInfo.InvariantCulture);
            listContainer.Attributes["type"] = first.ListMarker.MarkerFormat;
            listContainer.Style.AddTopMargin("0");
            listContainer.Style.AddBottomMargin("0");

            container = Wrapper(listContainer, first.ListMarker);

            // The possibly wrapped container takes the first item's position, then the items are
            // detached and moved into the innermost list, not the wrapper.
            first.AddBeforeSelf(container);
            group.Remove();
            listContainer.Add(group);
        }

        static bool AdjacentAndSameLevel(HtmlParagraph a, HtmlParagraph b)
        {
            // Items join only when b is a's immediate next sibling with the same level and format
            // and an index one higher: indexes 1, 2, 3 form one run, while a jump to 4 or a level
            // change starts another.
            if (a.Next is null || !ReferenceEquals(a.Next, b)) return false;

            return Comparable(a.ListMarker, b.ListMarker);
        }
        
        static HtmlContainer Wrapper(HtmlContainer a, ListMarker b)
        {
            ListLevelContext levelKind = b switch
            {
                OrderedListMarker om => om.Context, 
                UnorderedListMarker um => um.Context,
                _ => throw new InvalidCaseException(b)
            } ?? ListLevelContext.Unordered(b.Level);
            
            HtmlContainer result = a;

            // Every context entry except the last adds one wrapper around the current result. With
            // context [Ordered, Unordered, Ordered] the list goes into a new ol, that ol into a
            // new ul, and the ul is returned; a missing context falls back to an unordered one for
            // the marker's level.
            for (int i = 0; i < levelKind.Context.Count - 1; i++)
            {
                ListLevelContext.ListType levelLevel = levelKind.Context[i];

                HtmlContainer container = levelLevel switch
                {
                    ListLevelContext.ListType.Ordered => new HtmlOrderedList(),
                    ListLevelContext.ListType.Unordered => new HtmlUnorderedList(),
                    _ => throw new InvalidCaseException(b)
                };
                
                a = container;
                a.Style.AddTopMargin("0");
                a.Style.AddBottomMargin("0");
                a.Add(result);
                result = a;
            }
        
            return result;
        }

        static bool Comparable(ListMarker a, ListMarker b) => a.Level == b.Level && b.Index == a.Index + 1 && a.MarkerFormat == b.MarkerFormat;
    }
}
