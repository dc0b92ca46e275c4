using System.Globalization;
using System.Text.RegularExpressions;
using Lornetec.Html.Model.Converters;
using Lornetec.Html.Model.Elements;
using Lornetec.Html.Model.Lists.Ordinals;

namespace Lornetec.Html.Model.Lists;

/// <summary>
/// Assigns each list and list item its resolved number and marker text.
/// </summary>
public static class ContainerListNumbering
{
    /// <summary>
    /// Numbers every list reachable from <paramref name="root"/>.
    /// </summary>
    /// <param name="root">The document body or a list container within it.</param>
    public static void AssignMarkers(HtmlContainer root)
    {
        var numbering = new ListNumbering();

        // Nested tables are not descended into here; their cells are numbered on their own, each
        // starting fresh.
        var elements = root.Descendants(child => child is not HtmlTable).ToList();
        if (root is IListContainer)
        {
            numbering.AssignMarkers(root, ListContext(root));
        }

        foreach (var element in elements)
        {
            switch (element)
            {
                // Only top-level list containers start numbering; nested ones are reached through
                // the recursion inside AssignMarkers.
                case HtmlContainer container when container is IListContainer
                                                  && !ReferenceEquals(container, root)
                                                  && !container.Ancestors<IListContainer>().Any(ancestor =>
                                                      ReferenceEquals(ancestor, root)
                                                      || elements.Any(inScope => ReferenceEquals(inScope, ancestor))):
                    numbering.AssignMarkers(container, ListContext(container));
                    break;
                case HtmlParagraph paragraph when !paragraph.Ancestors<IListContainer>().Any():
                {
                    // A paragraph that ends the running numbering resets every level, so a later
                    // list restarts at its start value.
                    if (!numbering.Number(paragraph))
                    {
                        numbering = new ListNumbering();
                    }

                    break;
                }
                case HtmlTable table:
                    foreach (var cell in Cells(table))
                    {
                        AssignMarkers(cell);
                    }

                    // A table outside any list breaks the numbering, while one inside a list item
                    // leaves the counters running.
                    if (!table.Ancestors<IListContainer>().Any())
                    {
                        numbering = new ListNumbering();
                    }

                    break;
                // Any other block outside a list ends numbering, much as a plain paragraph would.
                case IBlockContent block when !block.Ancestors<IListContainer>().Any():
                    numbering = new ListNumbering();
                    break;
            }
        }
    }

    private static IEnumerable<HtmlTableCell> Cells(HtmlTable table) =>
        table.Descendants(child => child is not HtmlTable).OfType<HtmlTableCell>().ToList();

    private static IEnumerable<HtmlContainer> Children(HtmlContainer container) =>
        container.Descendants(child => child is not IListContainer and not HtmlTable)
            .OfType<IListContainer>().Cast<HtmlContainer>().ToList();

    private static ListLevelContext ListContext(HtmlContainer container) =>
        container is HtmlOrderedList ? ListLevelContext.Ordered() : ListLevelContext.Unordered();

    private static ListLevelContext NextContext(ListLevelContext context, HtmlContainer container) =>
        container is HtmlOrderedList ? context.NextOrdered() : context.NextUnordered();

    /// <summary>
    /// Carries the running counters of the lists met so far across paragraphs and list containers.
    /// </summary>
    private sealed class ListNumbering
    {
        private readonly LevelNumbering levels = new();

        /// <summary>
        /// Numbers a paragraph outside any list container.
        /// </summary>
        /// <returns>Whether the running numbering carries on past this paragraph.</returns>
        public bool Number(HtmlParagraph paragraph)
        {
            // Without data-list, numbering carries on only if data-list-before names something
            // other than none.
            if (paragraph.Attributes["data-list"] == null)
            {
                var before = paragraph.Attributes["data-list-before"];
                return before != null && before != "none";
            }

            // A paragraph whose markers are all deleted keeps the count running but takes no
            // number of its own.
            if (HasVisibleMarker(paragraph))
            {
                Open(paragraph);
            }

            return true;
        }

        private static bool HasVisibleMarker(HtmlParagraph paragraph)
        {
            var markers = paragraph.Descendants()
                .Where(element => element.Attributes["data-list-marker"] != null)
                .ToList();

            // No marker elements at all counts as visible; otherwise one marker not marked Delete
            // is enough.
            return markers.Count == 0 || markers.Any(marker => marker.Attributes["data-change-type"] != "Delete");
        }

        private void Open(HtmlParagraph paragraph)
        {
            var level = Level(paragraph.Attributes["data-level"]);
            var format = paragraph.Attributes["data-format"];
            // Same level and format go on from the last counter plus one; otherwise the count
            // restarts at data-start, which defaults to 1.
            levels.Open(level, format,
                levels.Continues(level, format) ? levels.CounterAt(level) + 1 : Start(paragraph.Attributes["data-start"]));
        }

        private static int Start(string value) =>
            int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var start) ? start : 1;

        private static int Level(string value) =>
            int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var level) && level > 0
                ? level
                : 1;

        public void AssignMarkers(HtmlContainer container, ListLevelContext context)
        {
            var type = container.Attributes["type"];
            var ordered = container is HtmlOrderedList;
            var markerLevel = context.MarkerLevel;
            // The bullet generator takes a zero-based level, hence markerLevel minus 1.
            var bullet = ordered ? null : UnorderedListMarkerGenerator.GetMarker(type, markerLevel - 1).ToString();
            var counter = ordered &&
                          int.TryParse(container.Attributes["start"], NumberStyles.Integer, CultureInfo.InvariantCulture,
                              out int start)
                ? start
                : 1;

            foreach (var child in container.Elements().ToList())
            {
                switch (child)
                {
                    case HtmlParagraph { TagName: "li" } entry:
                    {
                        // Opening before reading the marker makes the current counter the one the
                        // template shows, and clears any deeper levels.
                        levels.Open(markerLevel, type, counter);
                        var marker = ordered
                            ? levels.Marker(entry.Attributes["data-marker-template"], markerLevel)
                            : bullet;
                        entry.ListMarker = ordered
                            ? new OrderedListMarker(markerLevel, counter, marker!, type) { Context = context }
                            : new UnorderedListMarker(markerLevel, counter, marker!, type) { Context = context };
                        counter++;

                        foreach (var nested in Children(entry))
                        {
                            AssignMarkers(nested, NextContext(context, nested));
                        }

                        break;
                    }
                    // A list placed directly in another list, not in an li, goes one level deeper
                    // with the counters still open.
                    case HtmlContainer nested when nested is IListContainer:
                        AssignMarkers(nested, NextContext(context, nested));
                        break;
                }
            }
        }
    }
}

/// <summary>
/// Tracks the running counter, format and ordinal of each open list level.
/// </summary>
internal sealed partial class LevelNumbering
{
    private readonly Dictionary<int, int> NextCounter = new();
    private readonly Dictionary<int, Ordinal> Ordinals = new();
    private readonly Dictionary<int, string> Formats = new();

    [GeneratedRegex(@"%(\d+)")]
    private static partial Regex Placeholder();

    /// <summary>
    /// Whether the list at <paramref name="level"/> is the same list as the one that
    /// last numbered it - same format.
    /// </summary>
    public bool Continues(int level, string format) =>
        NextCounter.ContainsKey(level) && Formats.TryGetValue(level, out var last) && last == format;

    /// <summary>
    /// The next counter the list at <paramref name="level"/> would use.
    /// </summary>
    public int CounterAt(int level) => NextCounter.TryGetValue(level, out var counter) ? counter : 1;

    /// <summary>
    /// A list has opened at <paramref name="level"/>, which ends anything opened deeper.
    /// </summary>
    /// <param name="level">One-based list level.</param>
    /// <param name="format">Word's format name for the list, such as <c>decimal</c> or <c>lowerLetter</c>.</param>
    /// <param name="index">The number the list starts at.</param>
    public void Open(int level, string format, int index)
    {
        NextCounter[level] = index;
        Formats[level] = format;
        Ordinals[level] = OrderedListMarkerGenerator.GetOrdinal(format);

        // Anything opened deeper has ended; if this level returns, its count has to restart.
        foreach (var deeper in NextCounter.Keys.Where(open => open > level).ToList())
        {
            NextCounter.Remove(deeper);
            Ordinals.Remove(deeper);
            Formats.Remove(deeper);
        }
    }

    /// <summary>
    /// The marker text for the list at <paramref name="level"/>: each <c>%n</c> in the
    /// template is replaced with counter level <c>n</c>'s ordinal.
    /// </summary>
    /// <param name="template">The provider's <c>data-marker-template</c>, or null.</param>
    /// <param name="level">One-based list level.</param>
    /// <returns>The marker text, such as <c>2.</c> or <c>1.a.</c>.</returns>
    public string Marker(string template, int level)
    {
        var counter = Ordinal(level).At(CounterAt(level));
        if (string.IsNullOrEmpty(template))
        {
            // With no template the ordinal text gets a dot, so counter 2 in decimal becomes 2.
            return counter + '.';
        }

        // A single placeholder always takes this level's counter whatever number it names; only
        // with several does each %n look up level n.
        return Placeholder().Count(template) <= 1
            ? Placeholder().Replace(template, counter)
            : Placeholder().Replace(
                template,
                match =>
                {
                    var reference = int.TryParse(match.Groups[1].Value, NumberStyles.Integer,
                            CultureInfo.InvariantCulture, out var n)
                        ? n
                        : 0;
                    return Ordinal(reference).At(CounterAt(reference));
                });
    }

    /// <summary>
    /// Levels never opened are shown as decimal.
    /// </summary>
    private Ordinal Ordinal(int level) =>
        Ordinals.TryGetValue(level, out var ordinal) ? ordinal : new DecimalOrdinal();
}
