/*
 * Rebuilds div and blockquote containers from pairs of start and end marker elements in the body;
 * Preprocess does nothing. Postprocess pairs markers by shared Id, moves the siblings between each
 * pair into a new container that takes the start marker's place, and then strips every marker
 * still left, whether unmatched or split across different parents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Html.Model.Elements;
using Lornetec.Utilities.NetStandard.ExceptionHandling;

namespace Lornetec.Html.Model.Processing.Steps;

internal class BlockContainerProcessor : IProcessingStep
{
    public void Preprocess(HtmlDocument document)
    {
        
    }

    public void Postprocess(HtmlDocument document)
    {
        // All pairs are collected into a list before the tree changes. Pairs come in the order of
        // their end markers, so with nested pairs the inner container is built first and later
        // moved whole into the outer one.
        foreach ((HtmlBlockContainerStart start, HtmlBlockContainerEnd end) in PairedContainers(document).ToList())
        {
            //It is not valid to combine containers if they are in different places.
            if (!ReferenceEquals(start.Parent, end.Parent))
            {
                start.Remove();
                end.Remove();
                continue;
            }
            
            // The start marker's tag name and attributes decide the container; only div and
            // blockquote are accepted, and any other name throws.
            HtmlContainer container = ContainerFromOriginalType(start.TagName, start.Attributes);

            List<HtmlElement> children = start.Parent!.ChildrenBetweenExclusive(start, end).ToList();
            children.Remove();
            
            container.Add(children);
            start.ReplaceWith(container);
            end.Remove();
        }
        
        document.Body.Descendants().Where(IsABlockContainerStartOrEnd).Remove();
    }

    private static HtmlContainer ContainerFromOriginalType(string containerTagName, Attributes attributes) =>
        containerTagName switch
        {
            "div" => new HtmlDiv(attributes),
            "blockquote" => new HtmlBlockQuote(attributes),
            _ => throw new InvalidCaseException(containerTagName)
        };

    private static bool IsABlockContainerStartOrEnd(HtmlElement e) =>
        e is HtmlBlockContainerStart or HtmlBlockContainerEnd;

    private static IEnumerable<(HtmlBlockContainerStart Start, HtmlBlockContainerEnd End)> PairedContainers(
        HtmlDocument document)
    {
        Dictionary<Guid, HtmlBlockContainerStart> startById = new();

        foreach (HtmlElement element in document.Body.Descendants())
        {
            if (element is HtmlBlockContainerStart start)
                startById[start.Id] = start;
            
            if (element is not HtmlBlockContainerEnd end) continue;
            
            // An end whose Id had no earlier start is skipped; a later start with a repeated Id
            // replaces the earlier one in the map.
            if (!startById.TryGetValue(end.Id, out HtmlBlockContainerStart? correspondingStart)) continue;
            yield return (correspondingStart, end);
        }
    }
}
