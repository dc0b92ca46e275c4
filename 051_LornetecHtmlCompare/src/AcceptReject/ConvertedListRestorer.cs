using System.Globalization;
using Lornetec.Html.Compare.Formatting;
using Lornetec.Html.Model;
using Lornetec.Html.Model.Elements;
using Lornetec.Html.Model.Lists;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Html.Compare.AcceptReject;

internal sealed class ConvertedListRestorer
{
    private readonly HtmlListMarkerFormatter _markerFormatter;

    private readonly HtmlListMarginFormatter _marginFormatter;

    public ConvertedListRestorer(RedlineFormatter redlineFormatter)
    {
        _markerFormatter = redlineFormatter.ParagraphFormatter.ListMarkerFormatter;
        _marginFormatter = redlineFormatter.ParagraphFormatter.ListMarginFormatter;
    }

    /// <summary>
    /// Restore each run of adjacent list-shaped paragraphs whose marker survives
    /// as text into list items nested in real lists.
    /// </summary>
    /// <returns>
    /// Whether anything in the document was restored.
    /// </returns>
    public bool RestoreResolvedLists(HtmlDocument document, WordListDefinitions declared)
    {
        var restored = false;

        foreach (var siblingRun in GroupRuns(document))
        {
            var items = HarmoniseFormats(siblingRun.Select(CreateItem).ToList());
            foreach (var list in Chunk(items))
            {
                // A chunk is restored only when every item has a recognised marker and is
                // resolved. Otherwise the whole chunk is left as typed text.
                if (list.All(item => item.CanRestore))
                {
                    Restore(list, declared);
                    restored = true;
                }
            }
        }

        return restored;
    }

    /// <summary>
    /// Whether this paragraph is a list item, or an unresolved list item that
    /// still carries a previous list marker.
    /// </summary>
    private bool IsListShaped(HtmlParagraph paragraph)
    {
        // Unresolved items still count as list-shaped, so they keep a run together even though
        // their chunk is not restored.
        return paragraph.IsListItem
            || paragraph.PreviousListMarker is not NullListMarker
                && ListItemRevision.IsUnresolved(paragraph, _markerFormatter);
    }

    /// <summary>
    /// Pair a paragraph with the list marker recognised in its text and whether
    /// it is an unresolved list item.
    /// </summary>
    private Item CreateItem(HtmlParagraph paragraph)
    {
        var recognized = TextListMarker.TryFind(paragraph, out var prefix) ? prefix : null;
        var unresolved = ListItemRevision.IsUnresolved(paragraph, _markerFormatter);
        return new Item(paragraph, recognized, unresolved);
    }

    /// <summary>
    /// Give the recognised items of each level a common number format wherever
    /// their ordinal tokens read as one list, starting a new group where they
    /// stop doing so.
    /// </summary>
    private static List<Item> HarmoniseFormats(List<Item> items)
    {
        // Replacements go into a copy, so grouping and format resolution always read the markers
        // as originally recognised.
        var harmonised = items.ToList();
        foreach (var level in items.Where(item => item.Recognized != null).Select(item => item.Level).Distinct())
        {
            var group = new List<int>();
            foreach (var index in Enumerable.Range(0, items.Count))
            {
                var token = items[index].Recognized is { } recognized
                    ? TextListMarker.OrdinalToken(recognized.Marker.Value)
                    : null;
                if (items[index].Level == level && token != null)
                {
                    // When adding this token would stop the group reading as one list, the group
                    // so far gets its format and a new group starts with this item.
                    if (group.Count > 0 && !ReassembledRuns.ReadsAsOneList(OrdinalTokens(items, group.Append(index))))
                    {
                        ApplyCommonFormat(items, group, harmonised);
                        group = new List<int>();
                    }

                    group.Add(index);
                }
            }

            ApplyCommonFormat(items, group, harmonised);
        }

        return harmonised;
    }

    private static List<string> OrdinalTokens(IReadOnlyList<Item> items, IEnumerable<int> indices)
    {
        return indices.Select(index => TextListMarker.OrdinalToken(items[index].Recognized!.Marker.Value)).ToList();
    }

    private static void ApplyCommonFormat(IReadOnlyList<Item> items, List<int> group, List<Item> harmonised)
    {
        if (group.Count == 0)
        {
            return;
        }

        // A null format leaves the group's items as they were.
        var format = ReassembledRuns.ResolveFormat(OrdinalTokens(items, group));
        if (format == null)
        {
            return;
        }

        foreach (var index in group)
        {
            var item = items[index];
            if (item.Recognized!.Numbering.Format != format)
            {
                var numbering = item.Recognized.Numbering with { Format = format };
                harmonised[index] = new Item(item.Paragraph, item.Recognized with { Numbering = numbering }, item.Unresolved);
            }
        }
    }

    private static ListMarker CurrentListMarker(HtmlParagraph paragraph)
    {
        return paragraph.ListMarker is NullListMarker
            ? paragraph.PreviousListMarker
            : paragraph.ListMarker;
    }

    /// <summary>
    /// Split a run of sibling items into runs of items that each form one list.
    /// </summary>
    private static List<List<Item>> Chunk(IReadOnlyList<Item> items)
    {
        var chunks = new List<List<Item>> { };
        var lastAtLevel = new Dictionary<int, Item> { };
        var orphansAtLevel = new HashSet<int> { };
        Item? previous = null;

        foreach (var current in items)
        {
            // A new chunk resets the per-level memory, so continuity is judged only against items
            // of the same chunk.
            if (previous is null || Continues(previous, lastAtLevel, orphansAtLevel, current) is not true)
            {
                chunks.Add(new List<Item> { });
                lastAtLevel.Clear();
                orphansAtLevel.Clear();
            }

            chunks[chunks.Count - 1].Add(current);
            if (current.Recognized != null)
            {
                lastAtLevel[current.Level] = current;
                orphansAtLevel.Remove(current.Level);
            }
            else
            {
                // An item without a recognised marker on a level lets the next numbered item there
                // skip the index check, for example "1.", an unmarked item, then "3." still form
                // one list.
                orphansAtLevel.Add(current.Level);
            }

            // Returning to a shallower level forgets deeper levels, so a later sublist restarts
            // its own numbering check.
            foreach (var level in lastAtLevel.Keys.ToList())
            {
                if (level > current.Level)
                {
                    lastAtLevel.Remove(level);
                }
            }

            orphansAtLevel.RemoveWhere(level => level > current.Level);
            previous = current;
        }

        return chunks;
    }

    /// <summary>
    /// Whether `current` continues the list `previous` ends. A deeper item, an
    /// item without a recognised marker, or one with no earlier item on its
    /// level always continues. Otherwise the marker kind and format must match
    /// the last item on that level, and a numbered item must follow at the next
    /// index unless an unrecognised item sits on its level.
    /// </summary>
    private static bool Continues(
        Item previous,
        IReadOnlyDictionary<int, Item> lastAtLevel,
        IReadOnlySet<int> orphansAtLevel,
        Item current)
    {
        // Example: "1." then "2." on one level continues, while "1." then "3." starts a new chunk.
        // A bullet following a number on the same level always splits, because IsOrdered differs.
        return current.Level > previous.Level
            || current.Recognized is not { } recognized
            || !lastAtLevel.TryGetValue(current.Level, out var list)
            || recognized.Numbering.IsOrdered == list.Recognized!.Numbering.IsOrdered
                && recognized.Numbering.Format == list.Recognized!.Numbering.Format
                && (!recognized.Numbering.IsOrdered
                    || orphansAtLevel.Contains(current.Level)
                    || current.Index == list.Index + 1);
    }

    private IEnumerable<IReadOnlyList<HtmlParagraph>> GroupRuns(HtmlDocument document)
    {
        return document.Body!.Descendants<HtmlParagraph>()
            .Where(paragraph => paragraph.TagName == "p" && IsListShaped(paragraph))
            .ToList()
            .GroupAdjacent((previous, current) => previous.GetNextSibling() == current);
    }

    /// <summary>
    /// Turn each item into a list item with its recognised marker, then nest the
    /// items in ordered or unordered containers by level.
    /// </summary>
    private void Restore(IReadOnlyList<Item> items, WordListDefinitions declared)
    {
        // Every item is converted before any nesting starts. The nesting pass reads the new
        // ListMarker of later items when choosing container kinds and depths.
        foreach (var item in items)
        {
            var marker = CreateMarker(item);
            // The baseline is read from the margin-left the paragraph has before ConvertToListItem
            // runs, and before the marker text is removed.
            var baseline = ResolveBaseline(declared, item, marker.Level);
            item.Recognized!.Marker.Remove();
            item.Recognized.Tab.Remove();

            item.Paragraph.ListMarker = marker;
            item.Paragraph.PreviousListMarker = marker;
            _marginFormatter.ConvertToListItem(item.Paragraph);
            SeedBaselineColumn(item.Paragraph, baseline);
            SetMarkerTemplate(item);
        }

        var open = new List<OpenList> { };
        foreach (var item in items)
        {
            var marker = item.Paragraph.ListMarker;
            var level = marker.Level;
            // Levels are 1-based: open[n] holds the container for level n + 1, so entries deeper
            // than the current level are closed before the item is placed.
            if (open.Count > level)
            {
                open.RemoveRange(level, open.Count - level);
            }

            while (open.Count < level)
            {
                // Only the container at the item's own level takes its kind from this marker.
                // Containers opened for skipped levels stay unclaimed and are retyped by the first
                // item that lands in them directly.
                var claimedBy = open.Count == level - 1 ? marker : null;
                var container = CreateContainer(claimedBy);
                // The outermost container goes where the first item stood, so the restored list
                // keeps the run's place in the document.
                if (open.Count == 0)
                {
                    item.Paragraph.AddBeforeSelf(container);
                }
                else
                {
                    open[open.Count - 1].Container.Add(container);
                }

                open.Add(new OpenList(container, claimedBy != null));
            }

            var list = open[level - 1];
            // A claimed container keeps its kind, so a later item of another kind on the same
            // level joins it rather than splitting the list.
            if (!list.Claimed)
            {
                open[level - 1] = list = EnsureContainerType(list, marker);
            }

            item.Paragraph.Remove();
            list.Container.Add(item.Paragraph);
            MarkContainerType(list.Container, item.Paragraph);
        }
    }

    /// <summary>
    /// Record the declared level's marker column, and its indent when it has
    /// one, on the paragraph.
    /// </summary>
    private static void SeedBaselineColumn(
        HtmlParagraph paragraph,
        WordListDefinitions.Level? baseline)
    {
        if (baseline?.Column == null)
        {
            return;
        }

        paragraph.Attributes["data-marker-column"] = baseline.Column;
        if (baseline.Indent != null)
        {
            paragraph.Attributes["data-marker-indent"] = baseline.Indent;
        }
    }

    /// <summary>
    /// Find the declared list level a restored item reads as: an adoptable rule
    /// at the item's depth with the same template and format whose column the
    /// item's left margin steps a whole step past. Matches that disagree on
    /// column or indent resolve to none.
    /// </summary>
    private static WordListDefinitions.Level? ResolveBaseline(
        WordListDefinitions declared,
        Item item,
        int level)
    {
        var marginLeft = item.Paragraph.Style.GetValue("margin-left");
        if (string.IsNullOrEmpty(marginLeft)
            || !HtmlListMarginFormatter.TryParseMarginToPt(marginLeft, out var pt))
        {
            return null;
        }

        var numbering = item.Recognized!.Numbering;
        var rules = declared.Levels
            .Where(rule =>
                rule.IsAdoptable
                && rule.Depth == level
                && WordListDefinitions.NormaliseTemplate(rule.Template) == WordListDefinitions.NormaliseTemplate(numbering.Template)
                && (rule.Format ?? "1") == (numbering.Format ?? "1")
                && WidenedColumn.IsWholeStepPast(rule.Column, pt))
            .ToList();
        // Zero matches also give a count other than one, so no match and disagreeing matches both
        // yield null.
        if (rules.Select(rule => (rule.Column, rule.Indent)).Distinct().Count() != 1)
        {
            return null;
        }

        return rules[0];
    }

    private static void SetMarkerTemplate(Item item)
    {
        var template = WordListDefinitions.NormaliseTemplate(item.Recognized!.Numbering.Template);
        if (template != null)
        {
            item.Paragraph.Attributes["data-marker-template"] = template;
        }
    }

    /// <summary>
    /// Keep the container when its kind matches the marker; otherwise replace it
    /// with one of the right kind that takes over its children.
    /// </summary>
    private static OpenList EnsureContainerType(OpenList list, ListMarker marker)
    {
        if (list.Container is HtmlOrderedList == marker is OrderedListMarker)
        {
            return list with { Claimed = true };
        }

        var replacement = CreateContainer(marker);
        // The children are detached first and then added to the replacement, which takes the old
        // container's place.
        var items = list.Container.Elements().ToList();
        items.Remove();
        replacement.Add(items);
        list.Container.ReplaceWith(replacement);
        return new OpenList(replacement, true);
    }

    private static HtmlContainer CreateContainer(ListMarker? marker)
    {
        // A null marker, used for unclaimed intermediate containers, gives an unordered list until
        // an item retypes it.
        return marker is OrderedListMarker
            ? new HtmlOrderedList()
            : new HtmlUnorderedList();
    }

    private static ListMarker CreateMarker(Item item)
    {
        var numbering = item.Recognized!.Numbering;
        var token = item.Recognized.Marker.Value;
        var level = item.Level;

        return numbering.IsOrdered
            ? new OrderedListMarker(level, item.Index, token, numbering.Format)
            : new UnorderedListMarker(level, item.Index, token, numbering.Format);
    }

    private static void MarkContainerType(HtmlContainer container, HtmlParagraph first)
    {
        var attributes = container.Attributes;
        // ??= keeps the type set by the first item placed in the container. Start is set only when
        // this paragraph is the container's first paragraph.
        attributes["type"] ??= first.ListMarker.MarkerFormat;
        if (container.Elements<HtmlParagraph>().FirstOrDefault() == first)
        {
            attributes = container.Attributes;
            attributes["start"] ??= first.ListMarker.Index.ToString(CultureInfo.InvariantCulture);
        }
    }

    private sealed record Item(
        HtmlParagraph Paragraph,
        TextListMarker.Recognized? Recognized,
        bool Unresolved)
    {
        /// <summary>
        /// Level is reread from the paragraph each time, so after Restore it reflects the marker
        /// assigned there.
        /// </summary>
        public int Level => CurrentListMarker(Paragraph).Level;

        /// <summary>
        /// Index is fixed when the item is created; unrecognised items get 0.
        /// </summary>
        public int Index { get; } = Recognized == null
            ? 0
            : TextListMarker.ReadIndex(Recognized.Marker.Value, Recognized.Numbering);

        public bool CanRestore => Recognized != null && !Unresolved;
    }

    private sealed record OpenList(
        HtmlContainer Container,
        bool Claimed);
}
