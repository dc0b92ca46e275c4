using System.Runtime.CompilerServices;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Parsing;

/// <summary>
/// Per-package, first-encounter-ordered pastel palette for revision author
/// coloring. <see cref="For"/> returns the palette of the
/// <see cref="WordprocessingDocument"/> the part belongs to, so the same
/// author keeps the same color across every block of one render.
/// </summary>
internal sealed class RevisionAuthorPalette
{
    internal static readonly Lornetec.Docx.Layout.Model.ColorRgb[] Cycle =
    [
        new(209, 52, 56),
        new(0, 120, 212),
        new(92, 46, 145),
        new(73, 130, 5),
        new(204, 53, 149),
        new(113, 96, 232),
        new(3, 131, 135),
        new(109, 87, 0),
        new(207, 15, 31),
        new(78, 106, 237),
        new(177, 70, 194),
        new(57, 65, 70),
        new(11, 106, 11),
        new(202, 80, 16),
        new(117, 11, 28),
        new(93, 90, 88),
        new(136, 23, 152),
        new(105, 121, 126),
        new(0, 91, 112),
        new(142, 86, 46),
    ];

    /// <summary>
    /// Local names of revision elements whose author attribute selects a palette colour.
    /// </summary>
    private static readonly HashSet<string> RevisionElementNames =
    [
        "ins", "del", "moveFrom", "moveTo", "rPrChange", "pPrChange",
        "sectPrChange", "tblPrChange", "tblPrExChange", "trPrChange",
        "tcPrChange", "tblGridChange", "numberingChange", "cellIns",
        "cellDel", "cellMerge", "moveFromRangeStart", "moveToRangeStart",
        "customXmlInsRangeStart", "customXmlDelRangeStart",
        "customXmlMoveFromRangeStart", "customXmlMoveToRangeStart",
    ];

    private const string WordprocessingNamespace =
        "http://schemas.openxmlformats.org/wordprocessingml/2006/main";

    /// <summary>
    /// Keyed weakly on the package, so a palette lives as long as its document and is never shared
    /// between packages.
    /// </summary>
    private static readonly ConditionalWeakTable<OpenXmlPackage, RevisionAuthorPalette> PerPackage = new();

    private readonly Dictionary<string, int> slots = new();
    private readonly System.Threading.Lock gate = new();
    private readonly OpenXmlPackage package;
    private bool seeded;

    private RevisionAuthorPalette(OpenXmlPackage package)
    {
        this.package = package;
    }

    internal static RevisionAuthorPalette For(OpenXmlPart storyPart) =>
        PerPackage.GetValue(
            storyPart.OpenXmlPackage,
            static p => new RevisionAuthorPalette(p));

    /// <summary>
    /// The palette color for <paramref name="author"/>, assigning the
    /// next slot in this package's cycle on first encounter. Thread-safe
    /// against concurrent calls for (distinct) revisions sharing one
    /// package.
    /// </summary>
    internal Lornetec.Docx.Layout.Model.ColorRgb ColorFor(string author)
    {
        // Lock is re-entrant, so taking it again inside SlotOf does not deadlock.
        lock (this.gate)
        {
            return Cycle[this.SlotOf(author)];
        }
    }

    /// <summary>
    /// The cycle slot of <paramref name="author"/> within this package,
    /// assigning the next slot on first encounter. The whole method body
    /// runs under <see cref="gate"/>.
    /// </summary>
    private int SlotOf(string author)
    {
        lock (this.gate)
        {
            // Seeding runs under the lock before any slot is given out, so the first document
            // author is always slot 0.
            this.Seed();

            if (!this.slots.TryGetValue(author, out var slot))
            {
                // Slots wrap after 20 authors: the 21st author, with 20 already known, gets slot
                // 20 % 20 = 0 and shares the first colour.
                slot = this.slots.Count % Cycle.Length;
                this.slots[author] = slot;
            }

            return slot;
        }
    }

    /// <summary>
    /// One-time pre-seed by the first author attribute in document order
    /// (OpenXML SDK enumeration), so that author always takes the first
    /// slot whichever block asks first.
    /// </summary>
    private void Seed()
    {
        if (this.seeded)
            return;

        // The flag is set before scanning, so a document with no author attribute is scanned only
        // once.
        this.seeded = true;

        // Every part is scanned, and any element with a w:author attribute counts, not only
        // revision elements.
        var firstAuthor = this.package.GetAllParts()
            .SelectMany(part => part
                .RootElement?
                .Descendants<OpenXmlElement>()
                .Select(AuthorOf)
                .OfType<string>()
                ?? [])
            .FirstOrDefault();

        // With no author in the package, slots start empty and the first caller's author takes
        // slot 0.
        if (firstAuthor is not null)
            this.slots[firstAuthor] = 0;
    }

    /// <summary>
    /// The author of <paramref name="element"/> if it is a revision,
    /// otherwise <c>null</c>.
    /// </summary>
    internal static string? RevisionAuthorOf(OpenXmlElement element) =>
        element.NamespaceUri == WordprocessingNamespace
        && RevisionElementNames.Contains(element.LocalName)
            ? AuthorOf(element)
            : null;

    private static string? AuthorOf(OpenXmlElement element)
    {
        // Only a non-empty w:author in the WordprocessingML namespace counts; an empty value reads
        // as no author.
        foreach (var attribute in element.GetAttributes())
            if (attribute.LocalName == "author"
                && attribute.NamespaceUri == WordprocessingNamespace
                && !string.IsNullOrEmpty(attribute.Value))
                return attribute.Value;

        return null;
    }
}
