using Lornetec.Docx.Layout.Model;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace Lornetec.Docx.Layout.Parsing;

/// <summary>
/// Resolves the six header/footer stories and attaches them to the section
/// walker's <see cref="SectionModel"/>s. A reference that does not resolve to a header or footer
/// part is reported as <c>header-footer-part-missing</c>, and that slot keeps the inherited story.
/// </summary>
/// <remarks>
/// Inheritance per slot follows the OOXML rule: a section with no reference of its own for a slot
/// uses the preceding section's story.
/// </remarks>
internal static class HeaderFooterResolver
{
    /// <summary>
    /// Returns <paramref name="sections"/> with each record's header and footer sets filled in. A
    /// section without a matching entry in <paramref name="rawSectionProperties"/> inherits the
    /// preceding one's stories.
    /// </summary>
    public static IReadOnlyList<SectionModel> Resolve(
        IReadOnlyList<SectionModel> sections,
        IReadOnlyList<SectionProperties> rawSectionProperties,
        MainDocumentPart? mainPart,
        List<Diagnostic> diagnostics,
        Func<OpenXmlPartRootElement, string, IReadOnlyList<DocumentBlock>> loadStory)
    {
        // Both families start empty, so a first section with no references of its own gets empty
        // header and footer sets.
        var priorHeaders = HeaderFooterSet.Empty;
        var priorFooters = HeaderFooterSet.Empty;

        var resolved = new List<SectionModel>(sections.Count);
        for (var index = 0; index < sections.Count; index++)
        {
            var section = sections[index];
            // A section past the end of the raw list passes null, and every slot then keeps the
            // preceding section's story unchanged.
            var rawSectionProperties_ = index < rawSectionProperties.Count ? rawSectionProperties[index] : null;

            var headers = ResolveFamily(rawSectionProperties_, reference: true, priorHeaders, mainPart,
                diagnostics, loadStory);
            var footers = ResolveFamily(rawSectionProperties_, reference: false, priorFooters, mainPart,
                diagnostics, loadStory);
            // Carry the resolved sets forward, including slots that were themselves inherited, so
            // a story set once flows through every later section until one overrides that slot.
            priorHeaders = headers;
            priorFooters = footers;

            // Title-page handling is read only from this section's own properties and is not
            // inherited; with no properties or no titlePg element it is false.
            resolved.Add(section with
            {
                Headers = headers,
                Footers = footers,
                HasTitlePage = rawSectionProperties_?.GetFirstChild<TitlePage>() is { } titlePage && OoxmlToken.IsOn(titlePage),
            });
        }

        return resolved;
    }

    /// <summary>
    /// Resolves all three slots of one family (header or footer) for a single section.
    /// </summary>
    private static HeaderFooterSet ResolveFamily(
        SectionProperties? raw,
        bool reference,
        HeaderFooterSet inherited,
        MainDocumentPart? mainPart,
        List<Diagnostic> diagnostics,
        Func<OpenXmlPartRootElement, string, IReadOnlyList<DocumentBlock>> loadStory) =>
        new(
            Default: ResolveSlot(raw, reference, HeaderFooterValues.Default, inherited.Default,
                mainPart, diagnostics, loadStory),
            First: ResolveSlot(raw, reference, HeaderFooterValues.First, inherited.First,
                mainPart, diagnostics, loadStory),
            Even: ResolveSlot(raw, reference, HeaderFooterValues.Even, inherited.Even,
                mainPart, diagnostics, loadStory));

    /// <summary>
    /// Resolves one slot. No reference of that type on this section → the inherited story. A
    /// reference that does not resolve (no part for the id, or a part of the wrong kind) is reported
    /// and also falls back to the inherited story.
    /// </summary>
    private static IReadOnlyList<DocumentBlock> ResolveSlot(
        SectionProperties? raw,
        bool reference,
        HeaderFooterValues slot,
        IReadOnlyList<DocumentBlock> inherited,
        MainDocumentPart? mainPart,
        List<Diagnostic> diagnostics,
        Func<OpenXmlPartRootElement, string, IReadOnlyList<DocumentBlock>> loadStory)
    {
        if (raw is null)
        {
            return inherited;
        }

        // When several references share a type, only the first one counts; an unrecognised type is
        // treated as the default slot.
        var part = reference
            ? raw.Elements<HeaderReference>()
                .FirstOrDefault(headerReference => ToSlot(headerReference.Type) == slot)?.Id?.Value
            : raw.Elements<FooterReference>()
                .FirstOrDefault(footerReference => ToSlot(footerReference.Type) == slot)?.Id?.Value;

        if (part is null)
        {
            // This section does not override this slot; OOXML carries the story forward.
            return inherited;
        }

        if (mainPart is null)
        {
            // Reachable only in a container with no main part; there is no story to resolve against.
            return inherited;
        }

        var familyName = reference ? "header" : "footer";
        // The segment names the family and relationship id, such as header[rId7], and serves as
        // both the diagnostic location and the source path for the loaded story.
        var segment = $"{familyName}[{part}]";

        // The id must resolve to a part of the matching family; a footer part reached through a
        // header reference is reported as missing.
        if (!mainPart.TryGetPartById(part, out var openXmlPart) ||
            (reference ? openXmlPart is not HeaderPart : openXmlPart is not FooterPart))
        {
            diagnostics.Add(new Diagnostic(
                "header-footer-part-missing",
                DiagnosticSeverity.Warning,
                $"A {familyName} reference (r:id={part}) did not resolve to a " +
                $"{(reference ? "HeaderPart" : "FooterPart")}.",
                segment));
            return inherited;
        }

        var storyRoot = reference
            ? (OpenXmlPartRootElement)((HeaderPart)openXmlPart).Header!
            : ((FooterPart)openXmlPart).Footer!;

        // Each resolved slot loads its part again, so two sections that point at the same part
        // each get their own story.
        return loadStory(storyRoot, segment);
    }

    /// <summary>
    /// The raw attribute text is matched, so an absent type and any value other than first or even
    /// both fall to the default slot.
    /// </summary>
    private static HeaderFooterValues ToSlot(EnumValue<HeaderFooterValues> type) => OoxmlToken.RawText(type) switch
    {
        "first" => HeaderFooterValues.First,
        "even" => HeaderFooterValues.Even,
        _ => HeaderFooterValues.Default,
    };
}
