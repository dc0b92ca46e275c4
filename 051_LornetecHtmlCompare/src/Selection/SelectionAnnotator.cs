/*
 * Marks a selection in an HTML document by placing paragraphs that each hold one reserved
 * character around it, then uses those markers to remove, extract, replace or tag the content
 * between them. The reserved characters come from UniqueCharacterManager, keyed by two private
 * marker types. Every public method except InsertSentinels finds the markers by scanning paragraph
 * text, and fails with SentinelNotFound if they are absent. For this reason InsertSentinels, or a
 * document that already carries the markers, must come first.
 */
using System;
using Lornetec.Compare.Common;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Html.Compare.Utils;
using Lornetec.Html.Model;
using Lornetec.Html.Model.Elements;

namespace Lornetec.Html.Compare.Selection;

internal sealed class SelectionAnnotator
{
    /// <summary>
    /// The start and end characters are requested under different marker types. Searching text for
    /// them is how each method finds the selection boundaries.
    /// </summary>
    private readonly char _startSentinel;
    private readonly char _endSentinel;

    public SelectionAnnotator(UniqueCharacterManager characterManager)
    {
        _startSentinel = characterManager.GetSpecialCharacterFor(typeof(SelectionStartSentinel));
        _endSentinel = characterManager.GetSpecialCharacterFor(typeof(SelectionEndSentinel));
    }

    public void InsertSentinels(HtmlParagraph startParagraph, HtmlParagraph endParagraph)
    {
        var startSentinel = CreateSentinelParagraph(_startSentinel);
        var endSentinel = CreateSentinelParagraph(_endSentinel);

        // The start marker becomes the previous sibling of the first paragraph and the end marker
        // the next sibling of the last, so the selection lies between them.
        startParagraph.AddBeforeSelf(startSentinel);
        endParagraph.AddAfterSelf(endSentinel);
    }

    public void RemoveSentinels(HtmlDocument document)
    {
        var (startSentinel, endSentinel) = FindSentinelParagraphs(document);
        startSentinel.Remove();
        // If one paragraph holds both characters, it is found as both start and end, and this
        // check keeps it from being removed twice.
        if (!ReferenceEquals(startSentinel, endSentinel))
        {
            endSentinel.Remove();
        }
    }

    public HtmlDocument ExtractSelection(HtmlDocument document)
    {
        // Works on a clone, so the passed document keeps its markers and content.
        var clone = (HtmlDocument)document.Clone();
        var (startSentinel, endSentinel) = FindSentinelParagraphs(clone);
        // Trims the clone at every level up to the root: first the siblings before the start
        // marker, then the siblings after the end marker. The markers themselves are removed
        // afterwards.
        PruneAfterNodes(startSentinel);
        PruneBeforeNodes(endSentinel);

        startSentinel.Remove();
        if (!ReferenceEquals(startSentinel, endSentinel))
        {
            endSentinel.Remove();
        }

        return clone;
    }

    public void ReplaceSelectionContent(HtmlDocument targetDocument, HtmlDocument sourceDocument)
    {
        var (targetStart, targetEnd) = FindSentinelParagraphs(targetDocument);
        var (sourceStart, sourceEnd) = FindSentinelParagraphs(sourceDocument);

        // Both lists are gathered before anything changes. The target's old content is then
        // removed, and the source elements are inserted just before the target's end marker, so
        // both target markers stay in place.
        var replacement = CollectContentBetween(sourceStart, sourceEnd);
        var toRemove = CollectContentBetween(targetStart, targetEnd);

        toRemove.Remove();
        targetEnd.AddBeforeSelf(replacement);
    }

    public void AnnotateParagraphs(HtmlDocument document, string className)
    {
        var (startSentinel, endSentinel) = FindSentinelParagraphs(document);
        var paragraphs = document.Body.Descendants<HtmlParagraph>().ToList();
        var startIndex = paragraphs.IndexOf(startSentinel);
        var endIndex = paragraphs.IndexOf(endSentinel);
        // startIndex >= endIndex also rejects markers in the wrong order, and a single paragraph
        // holding both characters, which leaves nothing in between.
        if (startIndex < 0 || endIndex < 0 || startIndex >= endIndex)
        {
            throw new HtmlSelectionCompareException(
                HtmlSelectionCompareErrorCode.SentinelNotFound,
                "Selection alignment failed: sentinel markers were not found.");
        }

        // Tags only the paragraphs strictly between the markers, in the order Descendants lists
        // them. This includes nested paragraphs, but not the markers themselves.
        for (var i = startIndex + 1; i < endIndex; i++)
        {
            paragraphs[i].Attributes.AddClassName(className);
        }
    }

    private (HtmlParagraph StartParagraph, HtmlParagraph EndParagraph) FindSentinelParagraphs(HtmlDocument document)
    {
        // Keeps each paragraph with a text element that contains either reserved character. The
        // start marker is the first paragraph holding the start character, and the end marker is
        // the last paragraph holding the end character.
        var sentinelParagraphs = document.Body.Descendants<HtmlParagraph>()
            .Where(paragraph => paragraph.Descendants<HtmlTextElement>().Any(t => t.Value.Contains(_startSentinel) || t.Value.Contains(_endSentinel)))
            .ToList();

        if (sentinelParagraphs.Count == 0)
        {
            throw new HtmlSelectionCompareException(
                HtmlSelectionCompareErrorCode.SentinelNotFound,
                "Selection alignment failed: sentinel markers were not found.");
        }

        var startParagraph = sentinelParagraphs.FirstOrDefault(p => p.Descendants<HtmlTextElement>().Any(t => t.Value.Contains(_startSentinel)));
        var endParagraph = sentinelParagraphs.LastOrDefault(p => p.Descendants<HtmlTextElement>().Any(t => t.Value.Contains(_endSentinel)));

        if (startParagraph is null || endParagraph is null)
        {
            throw new HtmlSelectionCompareException(
                HtmlSelectionCompareErrorCode.SentinelNotFound,
                "Selection alignment failed: sentinel markers were not found.");
        }

        return (startParagraph, endParagraph);
    }

    private static HtmlParagraph CreateSentinelParagraph(char sentinel)
    {
        var paragraph = new HtmlParagraph(new Attributes());
        // Each marker paragraph holds one text element whose value is just the single reserved
        // character.
        paragraph.Add(new HtmlTextElement{ Value = sentinel.ToString() });
        return paragraph;
    }

    private static List<HtmlElement> CollectContentBetween(HtmlElement startSentinel, HtmlElement endSentinel)
    {
        var results = new List<HtmlElement>();
        HtmlElement? current = startSentinel;

        // Walks the start marker's following siblings and skips the start marker itself. It stops
        // at the end marker, or after the last sibling if the end marker is not a sibling. For
        // example, siblings [S, p1, p2, E, p3] yield [p1, p2].
        while (current != null)
        {
            var next = current.GetNextSibling();

            if (ReferenceEquals(current, startSentinel) || ReferenceEquals(current, endSentinel))
            {
                if (ReferenceEquals(current, endSentinel))
                {
                    break;
                }

                current = next;
                continue;
            }

            results.Add(current);
            if (ReferenceEquals(next, null))
            {
                break;
            }

            current = next;
        }

        return results;
    }

    private static void PruneAfterNodes(HtmlElement node)
    {
        var current = node;
        // Climbs from the node to the root and, at each level, removes the children that come
        // before the current element. For example, children [a, b, S, c] become [S, c].
        while (current.Parent != null)
        {
            var parent = current.Parent;
            var siblingsAfter = parent.Elements()
                .TakeWhile(child => !ReferenceEquals(child, current))
                .ToList();

            siblingsAfter.Remove();

            current = parent;
        }
    }

    private static void PruneBeforeNodes(HtmlElement node)
    {
        var current = node;
        // Climbs from the node to the root and, at each level, removes the children after the
        // current element. For example, children [a, E, b] become [a, E].
        while (current.Parent != null)
        {
            var parent = current.Parent;
            var siblingsBefore = parent.Elements()
                .SkipWhile(child => !ReferenceEquals(child, current))
                .Skip(1)
                .ToList();

            siblingsBefore.Remove();

            current = parent;
        }
    }

    /// <summary>
    /// These empty types only serve as keys for getting two distinct reserved characters.
    /// </summary>
    private sealed class SelectionStartSentinel
    {
    }

    private sealed class SelectionEndSentinel
    {
    }
}
