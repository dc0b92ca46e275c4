using Lornetec.Collections;
using Lornetec.Html.Model;
using Lornetec.Html.Model.Elements;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using log4net;

namespace Lornetec.Html.Compare.Formatting;

/// <summary>
/// The set of paragraphs that belong to lists which are being unified. When two lists are
/// unified, their revised versions are combined onto one list (so that their revised markers
/// appear once).
/// </summary>
internal sealed class ListConversionUnits
{
    #region Private Fields

    /// <summary>
    /// Holds paragraphs that carry a current or previous list id and belong to a unified set;
    /// Compute filters on either id before grouping.
    /// </summary>
    private readonly HashSet<HtmlParagraph> converting;

    #endregion

    #region Constructors

    private ListConversionUnits(HashSet<HtmlParagraph> converting)
    {
        this.converting = converting;
    }

    #endregion

    #region Static Instance Access

    /// <summary>
    ///     Gets an empty conversion list.
    /// </summary>
    public static ListConversionUnits None { get; } = new(new HashSet<HtmlParagraph>());

    #endregion

    #region Public Methods

    /// <summary>
    /// Determines whether the given paragraph belongs to a list being unified.
    /// </summary>
    /// <param name="paragraph">The paragraph to check.</param>
    /// <returns>True if the paragraph belongs to a converting list.</returns>
    public bool Contains(HtmlParagraph paragraph)
    {
        return converting.Contains(paragraph);
    }

    /// <summary>
    /// Computes the sets of lists to be unified in the given document.
    /// </summary>
    /// <param name="document">The html document to operate on.</param>
    /// <returns>The conversion units.</returns>
    public static ListConversionUnits Compute(HtmlDocument document)
    {
        // Paragraphs with a current or previous list id take part, so the "ListId ?? PreviousListId"
        // fallbacks below take PreviousListId for deleted list items.
        List<HtmlParagraph> paragraphs = document.Body.Descendants<HtmlParagraph>()
            .Where(paragraph => paragraph.ListId.HasValue || paragraph.PreviousListId.HasValue)
            .ToList();

        // Build a union find structure to group the lists being unified into sets
        var unionFind = new ListUnionFind();
        foreach (HtmlParagraph paragraph in paragraphs)
        {
            // Links a list to the list it came from, so a chain such as list 3 from list 1 and
            // list 5 from list 3 ends in one set; a paragraph without a previous id only registers
            // its own list.
            unionFind.Union(paragraph.ListId, paragraph.PreviousListId);
        }

        // Resolve the set of list sets to be unified
        HashSet<ListId> setsUnified = paragraphs
            .Where(ListItemRevision.IsPresent)
            .Select(member => unionFind.Find(member.ListId ?? member.PreviousListId!.Value))
            .ToHashSet();

        // Select those paragraphs in unified sets
        HashSet<HtmlParagraph> converting = paragraphs
            .Where(member => setsUnified.Contains(unionFind.Find(member.ListId ?? member.PreviousListId!.Value)))
            .ToHashSet();

        // An empty result behaves like None: Contains is false for every paragraph.
        return new ListConversionUnits(converting);
    }

    #endregion

    #region Nested Types

    /// <summary>
    /// A union find structure over list ids.
    /// </summary>
    private sealed class ListUnionFind
    {
        /// <summary>
        /// Every id seen maps to itself or to another id in its set; an id maps to itself only when
        /// it is its set's root.
        /// </summary>
        private readonly Dictionary<ListId, ListId> parents = new();

        /// <summary>
        /// Joins the sets of the two given lists. If only one list is given, it is registered on its own.
        /// </summary>
        public void Union(ListId? first, ListId? second)
        {
            // A missing id on either side leaves nothing to join, but the other id is still
            // registered so that Find later treats it as its own set.
            if (!first.HasValue || !second.HasValue)
            {
                ListId? single = first ?? second;
                if (single.HasValue)
                {
                    Find(single.Value);
                }

                return;
            }

            ListId firstRoot = Find(first.Value);
            ListId secondRoot = Find(second.Value);
            if (firstRoot != secondRoot)
            {
                // Attaching root to root, never the raw ids, keeps every set a single tree;
                // without the inequality check a root would stay its own parent anyway.
                parents[firstRoot] = secondRoot;
            }
        }

        /// <summary>
        /// Finds the representative of the set the given list belongs to.
        /// </summary>
        public ListId Find(ListId id)
        {
            // An unseen id starts its own set, so Find never fails on an id that Union did not
            // see.
            if (!parents.ContainsKey(id))
            {
                parents[id] = id;
                return id;
            }

            ListId root = id;
            while (parents[root] != root)
            {
                root = parents[root];
            }

            // Compress the path to the root
            ListId current = id;
            // Points every id on the walked path straight at the root, so later lookups on this
            // chain take one step.
            while (current != root)
            {
                ListId next = parents[current];
                parents[current] = root;
                current = next;
            }

            return root;
        }
    }

    #endregion
}
