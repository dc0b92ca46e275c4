/*
 * Turns a bundle's view state into an assembler request. The public builders differ only in the
 * rule pack, numbering, shown details and the callback that gives each included entry its content.
 * They all funnel into the private Build, which maps the section tree, cover, index template,
 * numbering rule and stamps. Once the whole tree is mapped, WithoutDanglingPointers rewrites any
 * pointer whose target takes up no pages. PageIds expands a range label such as a Bates range into
 * one identifier per page.
 */
using Lornetec.Bind.Engine.Redaction;
using Lornetec.Bind.Engine.Views;
using Lornetec.Bind.Engine.Views.Numbering;
using Lornetec.Bind.Pdf.Assemble;
using Lornetec.Bind.Types;
using System.Globalization;

namespace Lornetec.Bind.Engine.Jobs;

/// <summary>bundle in state to the assembler's request</summary>
static class AssemblyRequests
{
    /// <summary>
    /// Identifier series kinds whose range labels are expanded by PageIds into one identifier per
    /// page; entries whose series is of any other kind get no PageIds.
    /// </summary>
    private static readonly IdentifierSeriesKind[] PerPageKinds = {IdentifierSeriesKind.Bates, IdentifierSeriesKind.AppendixPage};

    /// <summary>
    /// Fallback pointer text when the template labels give no Pointer text; the "{page}" token is
    /// what Resolve looks for to tell a page reference.
    /// </summary>
    internal const string PointerText = "See page {page}";

    /// <summary>
    /// Fallback struck-out text for a removal reason with no mapped label, and the text Resolve
    /// uses when a struck-out entry's page reference can't be met.
    /// </summary>
    internal const string RemovedText = "Removed";

    /// <summary>the bundle in its whole extent</summary>
    public static AssemblyRequest Build(
        ViewMatter view,
        ViewBundle bundle,
        IReadOnlyDictionary<string, EntryRun> prepared) =>
        Build(
            view,
            bundle,
            view.PackOf(bundle),
            view.NumberingOf(bundle),
            DetailsView.ShownOf(view, bundle, null),
            (entry, _) => prepared.TryGetValue(entry.Id, out EntryRun run)
                ? new EntryContent.Prepared(
                    "",
                    entry.PageSelection,
                    AssemblyAreas.WithReasons(
                        AssemblyAreas.From(run.Plan), run.Marks))
                        { Links = [.. BundleLinks.Of(view, bundle, entry)
                            .Select(l => l.Item1)] }
                : null);

    /// <summary>a book reduced to the front matter drafted against details</summary>
    public static (AssemblyRequest, int) FrontMatter(
        ViewMatter view,
        ViewBundle bundle,
        BundleDetails? details,
        TemplateSettings? templates)
    {
        // The pack may be overridden below with the caller's draft templates while its other
        // settings are kept.
        RulePack pack = view.PackOf(bundle);

        // Details already stored on the latest run win unless the bundle is Empty; otherwise the
        // shown details are drafted from the passed details, or from the view when those are null.
        DetailsShown? shown = (bundle.State == BundleState.Empty ? null : bundle.Latest?.Details) ??
            DetailsView.ShownOf(view, bundle, details);

        // Stored numbering is used once any final exists or when no draft details are given; only
        // a draft before any final renumbers with the draft's identifier series.
        NumberingDto numbering = bundle.Finals.Count > 0 || details is null
            ? view.NumberingOf(bundle)
            : view.NumberingWith(bundle, details.Series);

        // Every included entry is given pages 1..PageCount and no redactions, so the front matter
        // lays out against real page counts without source files; an entry with no numbering row
        // gets zero pages.
        AssemblyRequest request = Build(
            view,
            bundle,
            templates is not null ? pack with { Templates = templates } : pack,
            numbering,
            shown,
            (_, row) => new EntryContent.Prepared(
                "",
                [.. Enumerable.Range(1, row?.PageCount ?? 0)],
                new Dictionary<int, SourceRedaction>()));

        // The second value is the front matter length in pages, cover plus index.
        return (request, numbering.CoverPages + numbering.IndexPages);
    }

    /// <summary>the bundle with every included entry standing as a slip sheet of the given text</summary>
    public static AssemblyRequest Sample(
        ViewMatter view,
        ViewBundle bundle,
        string pageText) =>
        Build(
            view,
            bundle,
            view.PackOf(bundle),
            view.NumberingOf(bundle),
            DetailsView.ShownOf(view, bundle, null),
            (_, row) => new EntryContent.SlipSheet(row?.PageCount ?? 0, pageText));

    /// <summary>
    /// Shared core; the callback decides content only for Included entries, and returning null from
    /// it drops that entry from the tree.
    /// </summary>
    private static AssemblyRequest Build(
        ViewMatter view,
        ViewBundle bundle,
        RulePack pack,
        NumberingDto numbering,
        DetailsShown? shown,
        Func<Entry, NumberingRowDto?, EntryContent?> included)
    {
        ChangePolicy policy = pack.ChangePolicy;

        // ToDictionary throws if two numbering rows share an EntryId.
        Dictionary<string, NumberingRowDto> rows = numbering.Rows.ToDictionary(r => r.EntryId);

        TemplateSettingsLabels labels = pack.Templates.Labels;

        // Under pack numbering, row labels are printed, the index shows pack pages and per-section
        // numbering is turned off.
        bool packSets = policy.Numbering == ChangePolicyNumbering.Pack;

        // Built from the live tree so Unresolved entries can be pointed at whichever entry fills
        // them.
        Dictionary<string, string> pointers = PointerTargets(bundle.Root);

        (Dictionary<string, string> tabs, Dictionary<string, string> pageOf) = IndexLayout.TabsOf(
            ViewMatter.InputOf(bundle).Root, rows, policy);

        // Notes are carried only when the index is on and its Note column is shown.
        bool noteColumn = NumberingPack.IndexOn(policy, pack.Templates) &&
            pack.Templates.Index.Columns.Any(c => c is { Column: Lornetec.Bind.Types.IndexColumn.Note, Shown: true });

        // The hearing line joins hearing type and formatted date with a space and drops empty
        // parts, so a type of "Trial" with no date gives just "Trial".
        CoverDetails? cover = !pack.Templates.Cover.Enabled ? null : new(
            shown.Court,
            shown.ClaimNumber,
            shown.CaseTitle,
            [.. shown.Parties.Select(p => new CoverParty(p.Name, p.Role))],
            string.Join(' ', new[] {
                shown.Hearing.Type,
                IndexDates.Format(shown.Hearing.Date, IndexDates.Of(pack.Templates.Index.DateFormat)) }
                .Where(x => !string.IsNullOrEmpty(x))),
            shown.BundleTitle,
            shown.PreparedBy)
        {
            // Cover fields are mapped to the assembler's enum by name; BundleTitle is left out of
            // this list, and the title is passed separately.
            Fields = [.. CoverFields.Of(pack.Templates)
                .Where(f => f.Field != CoverFieldUseField.BundleTitle)
                .Select(f => Enum.Parse<CoverField>(f.Field.ToString()))],

            Custom = shown.Fields ?? new Dictionary<string, string>(),
        };

        TemplateSettingsIndex index = pack.Templates.Index;

        // The MainPage column is kept even when hidden, while other hidden columns are dropped.
        IndexTemplate? indexTemplate = NumberingPack.IndexOn(policy, pack.Templates)
            ? new([.. index.Columns
                .Where(x => x.Shown || x.Column == Lornetec.Bind.Types.IndexColumn.MainPage)
                .Select(x => Enum.Parse<Lornetec.Bind.Pdf.Assemble.IndexColumn>(x.Column.ToString()))],
                index.GroupBySection)
            {
                DateFormat = IndexDates.Of(index.DateFormat),

                StruckOut = index.StruckOut == TemplateSettingsIndexStruckOut.Strike
                    ? IndexStruckOut.Strike
                    : IndexStruckOut.Mark,

                LinesPerPage = view.IndexLinesPerPage(bundle, numbering),
            }
            : null;

        (PdfFont font, double size, IReadOnlyList<int> widths) = IndexLayout.IndexFont(pack.Templates);

        // Front matter exists only if there is a cover or an index; the document template hash is
        // sent only with a cover.
        FrontMatterRequest? frontMatter = cover is not null || indexTemplate is not null
            ? new(cover, indexTemplate)
            {
                Font = Enum.Parse<TemplateFont>(font.ToString()),
                HeadingSizePt = pack.Templates.HeadingSizePt,
                BodySizePt = size,
                IndexWidths = widths,

                Template = cover is not null && pack.Templates.Document is { } document
                    ? new(document.Sha256)
                    : null,

                CoverLayout = pack.Templates.Cover.Layout,

                Labels = new()
                {
                    IndexHeading = labels.IndexHeading,
                    Between = labels.Between,
                    PartiesJoiner = labels.PartiesJoiner,
                    PreparedBy = labels.PreparedBy,
                    StruckOut = labels.StruckOut,
                    Withdrawn = labels.Withdrawn,

                    Columns = new Dictionary<Lornetec.Bind.Pdf.Assemble.IndexColumn, string>
                    {
                        [Lornetec.Bind.Pdf.Assemble.IndexColumn.Tab] = labels.Columns.Tab,
                        [Lornetec.Bind.Pdf.Assemble.IndexColumn.Title] = labels.Columns.Title,
                        [Lornetec.Bind.Pdf.Assemble.IndexColumn.Date] = labels.Columns.Date,
                        [Lornetec.Bind.Pdf.Assemble.IndexColumn.Identifier] = labels.Columns.Identifier ?? "",
                        [Lornetec.Bind.Pdf.Assemble.IndexColumn.Pages] = labels.Columns.Pages,
                        [Lornetec.Bind.Pdf.Assemble.IndexColumn.Note] = labels.Columns.Note ?? "",
                        [Lornetec.Bind.Pdf.Assemble.IndexColumn.MainPage] = labels.Columns.MainPage ?? "",
                    },
                },
            }
            : null;

        // Paper size comes from the pack and is applied to the whole request.
        PaperSize size0 = FrontMatterPaper.Of(pack.Paper.Size);

        // Maps one tree node; sections keep their children minus dropped entries and take their
        // number from the index layout, and entries become null when no content applies.
        AssemblyNode? NodeOf(TreeNode node)
        {
            if (node is TreeSection s)
            {
                return new AssemblySection(
                    s.Id,
                    s.Title,
                    [.. s.Children.Select(NodeOf).OfType<AssemblyNode>()])
                    {
                        Number = pageOf.GetValueOrDefault(s.Id),
                    };
            }

            // Any node that isn't a section is taken to be a TreeEntry carrying an entry.
            Entry entry = ((TreeEntry)node).Entry!;
            NumberingRowDto? row = rows.GetValueOrDefault(entry.Id);

            // Included entries defer to the caller's callback; Unresolved entries point at their
            // filler only when the row has a Pointer and some entry fills them, and Removed
            // entries depend on removal kind.
            EntryContent? content = entry.State switch {
                EntryState.Included => included(entry, row),

                EntryState.Unresolved => row?.Pointer is null || !pointers.TryGetValue(entry.Id, out string? target)
                    ? new EntryContent.Placeholder(labels.Placeholder)
                    : new EntryContent.Placeholder(labels.Pointer ?? PointerText) { PageOf = target },

                EntryState.Removed => entry.RemovalKind is RemovalKind k ? k switch {
                        RemovalKind.Delete => new EntryContent.StruckOut(
                                row?.PageCount ?? 0,
                                entry.RemovalReason switch {
                                        RemovalReason.Superseded => labels.Removed.Superseded,
                                        RemovalReason.Withdrawn => labels.Removed.Withdrawn,
                                        RemovalReason.ByDirection => labels.Removed.ByDirection,
                                        _ => RemovedText,
                                    })
                                {
                                    // Only a superseded deletion points at its replacement; other
                                    // reasons carry no page reference.
                                    PageOf = entry.RemovalReason == RemovalReason.Superseded
                                        ? entry.ReplacedBy : null,
                                },

                        RemovalKind.SlipSheet => new EntryContent.SlipSheet(
                                row?.PageCount ?? 0, labels.SlipSheet),

                        RemovalKind.Withdraw => new EntryContent.Withdrawn(),

                        _ => null,
                    } : null,

                _ => null,
            };

            // Entries in other states, or with an unknown removal kind, are left out of the bundle
            // entirely.
            if (content is null)
            {
                return null;
            }

            // The identifier series is the first one on the entry's row, else the pack's first
            // series, else none.
            string? identifier = row?.Identifiers is { Count: >= 1 } ids
                ? ids[0].SeriesId
                : pack.IdentifierSeries is { Count: >= 1 } series
                    ? series[0].Id
                    : null;

            // With no identifier, no series matches and the entry gets no per-page identifiers.
            IdentifierSeries? summary = pack.IdentifierSeries!
                .FirstOrDefault(x => x.Id == identifier);

            AssemblyEntry assembled = new(entry.Id, view.EntryTitle(entry), content)
            {
                Tab = tabs.GetValueOrDefault(entry.Id),
            };

            // Labels are shown only under pack numbering and only when the row has a non-empty
            // one.
            assembled.Label = (packSets && !string.IsNullOrEmpty(row?.Label) ? row.Label : null)!;

            assembled.Date = view.Doc(entry.DocumentId)?.Date;

            // Withdrawn entries occupy no pages, so they get no per-page identifiers.
            assembled.PageIds = content is not EntryContent.Withdrawn && summary is not null &&
                PerPageKinds.Contains(summary.Kind) && row is not null
                ? PageIds(row.Label, row.PageCount)
                : null;

            // Drives the index mark: struck-out entries are struck, withdrawn entries marked, all
            // others plain.
            assembled.Mark = content switch {
                EntryContent.StruckOut => IndexMark.Strike,
                EntryContent.Withdrawn => IndexMark.Withdrawn,

                _ => IndexMark.None,
            };

            // A note appears on the index only if the Note column is on and the entry asks for it.
            assembled.Note = noteColumn && entry.Note is { PrintOnIndex: true } note
                ? new(note.Text, true)
                : null;

            return assembled;
        }

        // Pointer checks run after the whole tree is mapped, because a target may sit in any
        // section.
        List<AssemblyNode> children = WithoutDanglingPointers(
            [.. bundle.Root.Children.Select(NodeOf).OfType<AssemblyNode>()],
            labels);

        // The page-range separator defaults to an en dash when the label setting is neither To nor
        // Hyphen.
        NumberingRule rule = new(
            policy.NumberingStart == ChangePolicyNumberingStart.Supporting
                ? NumberingStart.Supporting
                : NumberingStart.Main,
            packSets
                ? IndexPagesColumn.PackPage : IndexPagesColumn.BundlePage)
        {
            RangeSeparator = labels.PageRangeSeparator switch {
                TemplateSettingsLabelsPageRangeSeparator.To => " to ",
                TemplateSettingsLabelsPageRangeSeparator.Hyphen => "-",
                _ => "–",
            },

            PerSection = !packSets && policy.NumberingScope == ChangePolicyNumberingScope.Section,

            SectionSeparator = ViewTree.SectionSeparator(policy)
        };

        // Every request built here is marked as a preview, and the output file name is the bundle
        // name plus ".pdf".
        AssemblyRequest request = new(size0, children, rule, [.. pack.Stamps.Select(StampOf)], frontMatter)
        {
            Properties = new() { Title = shown.BundleTitle },
            FileName = bundle.Name + ".pdf",
            Preview = true,
            ReasonLabels = pack.RedactionBox?.Label == RulePackRedactionBoxLabel.Reason,
        };

        return request;
    }

    /// <summary>pointers to entries that take up nothing in the bundle fall back to plain labels</summary>
    private static List<AssemblyNode> WithoutDanglingPointers(
        List<AssemblyNode> nodes,
        TemplateSettingsLabels labels)
    {
        // Ids of entries that take up pages: Prepared unless its page list is empty (a null list
        // counts), every Placeholder, and slip or struck-out sheets with at least one page;
        // Withdrawn never counts.
        HashSet<string> ids = [.. EntriesOf(nodes).Where(e => e.Content switch {
                EntryContent.Prepared prepared => prepared.Pages is not { Count: 0 },
                EntryContent.Placeholder => true,
                EntryContent.SlipSheet slip => slip.Pages > 0,
                EntryContent.StruckOut struck => struck.Pages > 0,
                _ => false,
            })
            .Select(e => e.Id)];

        // A struck-out entry whose page reference is unmet, either by pointing at a non-occupying
        // entry or by holding "{page}" with no target, falls back to RemovedText; a placeholder
        // pointing at a non-occupying entry falls back to the plain placeholder label.
        AssemblyNode Resolve(AssemblyNode node) =>
            node is AssemblySection s
                ? s with { Children = [.. s.Children.Select(Resolve)] }
                : node is AssemblyEntry e

                    ? e.Content is EntryContent.StruckOut st

                        && (st.PageOf is not null || st.Text.Contains("{page}", StringComparison.Ordinal))

                        && (st.PageOf is null || !ids.Contains(st.PageOf))

                        ? e with { Content = new EntryContent.StruckOut(st.Pages, RemovedText) }
                        : e.Content is EntryContent.Placeholder ph
                            && ph.PageOf is string placing && !ids.Contains(placing)
                            ? e with { Content = new EntryContent.Placeholder(labels.Placeholder) }
                            : node
                    : node;

        return [.. nodes.Select(Resolve)];
    }

    /// <summary>filled entry -> the entry filling it, the first met in tree order</summary>
    static Dictionary<string, string> PointerTargets(TreeSection root)
    {
        // Ordinal keys match entry ids exactly.
        Dictionary<string, string> pointers = new(StringComparer.Ordinal);

        void Walk(TreeNode node)
        {
            if (node is TreeSection section)
            {
                foreach (TreeNode child in section.Children)
                {
                    Walk(child);
                }
            }
            else if (((TreeEntry)node).Entry is { } entry && entry.Fills is { } stands)
            {
                // TryAdd keeps the first filler in tree order when several entries fill the same
                // one.
                pointers.TryAdd(stands, entry.Id);
            }
        }

        Walk(root);

        return pointers;
    }

    /// <summary>a stamp definition as the assembler's rule</summary>
    static StampRule StampOf(StampDefinition stamp) =>
        new(stamp.Content, stamp.Edge == ChangePolicyReservedZoneEdge.Outer ? StampEdge.Outer : StampEdge.Inner,
            Enum.Parse<StampAlignment>(stamp.Alignment.ToString()), stamp.MarginPt)
    {
        // Edge, scope and covering rule are two-way: anything but Outer, FrontMatter or Replace
        // becomes Inner, Bundle or Skip.
        AppliesTo = stamp.AppliesTo == StampDefinitionAppliesTo.FrontMatter
            ? StampScope.FrontMatter : StampScope.Bundle,
        IncludeFrontMatter = stamp.IncludeFrontMatter,

        Font = Enum.Parse<StampFont>(stamp.Font.ToString()),
        SizePt = stamp.FontSizePt,
        Bold = stamp.Bold,
        Boxed = stamp.Boxed,

        WhenCoveringContent = stamp.WhenCoveringContent == StampDefinitionWhenCoveringContent.Replace
            ? CoveringRule.Replace : CoveringRule.Skip,
    };

    /// <summary>a range label enumerated to per-page identifiers, one per page</summary>
    internal static IReadOnlyList<string> PageIds(string label, int count)
    {
        // Zero pages require an empty label; a non-empty label means the range and the source
        // disagree.
        if (count == 0)
        {
            if (label.Length != 0)
            {
                throw new GenerateException(JobErrorKey.SourceMissing,
                    "identifier range " + label + " isn't 0 pages");
            }

            return [];
        }

        // A single page's label is already its identifier.
        if (count == 1)
        {
            return [label];
        }

        // Ranges are split on an en dash, so a label joined with any other separator fails the
        // two-side check below.
        string[] sides = label.Split("–");

        // Index where the trailing digits of the start begin; for "AB0012–AB0015" the start
        // "AB0012" ends in four digits, so split is 2.
        int split = sides[0].Length - sides[0].Reverse().TakeWhile(char.IsAsciiDigit).Count();

        // Fails if there isn't exactly one dash, if the start has no trailing digits, or if they
        // don't parse as a long.
        if (sides.Length != 2 || split == sides[0].Length
            || !long.TryParse(sides[0][split..], CultureInfo.InvariantCulture, out long first))
        {
            throw new GenerateException(JobErrorKey.SourceMissing,
                "identifier range " + label + " isn't one per page");
        }

        // Keeps the start's zero padding; "0012" gives width 4.
        int width = sides[0].Length - split;

        // Prefix plus padded counter; for the example with count 4 this yields AB0012, AB0013,
        // AB0014, AB0015.
        List<string> ids = [.. Enumerable.Range(0, count)
            .Select(i => sides[0][..split] +
                (first + i).ToString(CultureInfo.InvariantCulture).PadLeft(width, '0'))];

        // The last generated id must equal the range's end exactly, so a page count that disagrees
        // with the range, or differently padded end digits, throws.
        return ids[^1] == sides[1]
            ? ids
            : throw new GenerateException(JobErrorKey.SourceMissing,
                $"identifier range {label} isn't {count} pages");
    }

    /// <summary>every entry of an assemble request tree, at any depth</summary>
    internal static IEnumerable<AssemblyEntry> EntriesOf(
        IEnumerable<AssemblyNode> nodes) =>
        nodes.SelectMany(n => n is AssemblySection s
            ? EntriesOf(s.Children)
            : [(AssemblyEntry)n]);
}
