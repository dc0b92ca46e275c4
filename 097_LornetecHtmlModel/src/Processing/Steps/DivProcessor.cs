/*
 * Turns each matched pair of div start and end markers into a real HtmlDiv after conversion, then
 * removes every marker left over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Html.Model.Elements;

namespace Lornetec.Html.Model.Processing.Steps
{
    internal class DivProcessor : IProcessingStep
    {
        public void Preprocess(HtmlDocument document)
        {
        }

        public void Postprocess(HtmlDocument document)
        {
            // The pairs are collected into a list first because the loop changes the tree being
            // walked.
            foreach ((var start, var end) in DivMarkers(document).ToList())
            {
                // Markers under different parents cannot wrap a contiguous run, so both are
                // dropped and the content stays flat.
                if (start.Parent != end.Parent)
                {
                    start.Remove();
                    end.Remove();
                    continue;
                }

                var div = new HtmlDiv(start.Attributes);
                var childrenBetween = start.Parent.ChildrenBetweenExclusive(start, end).ToList();
                childrenBetween.Remove();
                div.Add(childrenBetween);
                start.ReplaceWith(div);
                end.Remove();
            }

            document.Body.Descendants()
                .Where(d => d is HtmlDivStart || d is HtmlDivEnd)
                .Remove();
        }

        private static IEnumerable<(HtmlDivStart, HtmlDivEnd)> DivMarkers(HtmlDocument document)
        {
            var starts = new Dictionary<Guid, HtmlDivStart>();
            // Pairs are yielded as their ends appear. With descendants in document order, [StartA,
            // p1, StartB, p2, EndB, EndA] first wraps p2 in a div, then A wraps p1 and that new
            // div.
            foreach (var element in document.Body.Descendants())
            {
                if (element is HtmlDivStart start)
                {
                    starts[start.Id] = start;
                }
                else if (element is HtmlDivEnd end && starts.TryGetValue(end.Id, out var matchingStart))
                {
                    yield return (matchingStart, end);
                }
            }
        }
    }
}
