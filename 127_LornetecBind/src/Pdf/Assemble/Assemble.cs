using System.Text.Json.Serialization;
using Lornetec.Bind.Pdf;
using Lornetec.Bind.Text;

namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>
/// One internal link whose target the assembly could not resolve.
/// The hyperlink is emitted with a <c>#bind-lost:&lt;entryId&gt;</c> anchor (search-heal still fires; the
/// destination tail just isn't precise) and an entry is recorded in <c>pdf.assemble.json</c>.
/// </summary>
/// <param name="EntryId">The GoToIndex entry owning the link.</param>
/// <param name="SourcePage">Body page number the link lives on.</param>
/// <param name="Target">The link's target (blockId / heading title).</param>
/// <param name="Reason">Why resolution failed.</param>
public sealed record LinkWarning(string EntryId, int SourcePage, string Target, string Reason);

/// <summary>
/// Pixel-measured front matter for a document: a rendered cover page (per the template's
/// <c>cellMargins.leftPx</c>) and a real index (replacing the legacy 5/95/99 hardcoded
/// proportions). Structured request.
/// </summary>
/// <param name="Cover">Title / NamedAs / Version / JobId, from the <c>.bindpkg</c> side-channel.</param>
/// <param name="Index">Ordered GoToIndex entries (version-2/4 payloads) to list on the index page.</param>
public sealed record FrontMatterRequest(
    CoverDetails Cover,
    IndexTemplate Index)
{
    /// <summary>Document font; drives width measurement + rendering metric tuning.</summary>
    public TemplateFont Font { get; init; }

    /// <summary>Cover title size in points. Default 14.</summary>
    public double HeadingSizePt { get; init; } = 14d;

    /// <summary>Cover metadata / index body size in points. Default 11.</summary>
    public double BodySizePt { get; init; } = 11d;

    /// <summary>
    /// Server-sourced localised labels (from <c>Jobs.TargetLanguage</c>) for the cover metadata
    /// and the index columns. English fallback per missing field.
    /// </summary>
    public FrontMatterLabels? Labels { get; init; } = new FrontMatterLabels();

    /// <summary>
    /// Optional Word cover template. When set, the cover is read from the
    /// <c>.docx</c> bytes at <c>{slug}/source/{sha256}</c> and rendered via
    /// <see cref="WordFrontMatterRenderer"/>. Absent → built-in layout. The
    /// <see cref="CoverLayout"/> field is ignored when <see cref="Template"/> is set.
    /// </summary>
    public WordTemplateFile? Template { get; init; }

    /// <summary>
    /// Cover layout to render when <see cref="Template"/> is null — a <c>CoverLayouts</c> id
    /// (<c>"builtIn:cover@1"</c> | <c>"builtIn:cover@2"</c> (default) | <c>"builtIn:cover@3"</c> |
    /// <c>"customField:html"</c>), fallbacks and resolution per
    /// <see cref="CoverLayouts.Resolve"/>. Never throws; every call emits a structured
    /// <c>cover-layout</c> log line. A <c>"builtIn:wordTemplate@1"</c> request against a cover
    /// with no template is a logged fallback, never a throw.
    /// </summary>
    public string CoverLayout { get; init; } = "builtIn:cover@2";

    /// <summary>
    /// Explicit index-column widths (points, loose, top-aligned mirror of the TOC measurement —
    /// linked text starts at the left margin, page numbers end at the right margin). Width:
    /// caller &gt; <c>"indexWidth"</c> template <c>tags</c> (<c>Word.IndexWidths.Extract</c>
    /// reads them from the docx) &gt; measured shortfall. Empty/null → shortfall + tags.
    /// </summary>
    public IReadOnlyList<int>? IndexWidths { get; init; }

    /// <summary>
    /// Caller-supplied values for the documented coverBody placeholder vocabulary
    /// (<c>NamedAs</c>, <c>TargetLanguage</c>, <c>Now</c>, …) consulted before the <c>unnamed</c>
    /// convention, Wordprocessor-style (<c>«X»</c>). Both cover layouts retain it as the L1 lookup
    /// table; coverBody-authored tokens (<c>{CustomField[--target-language]}</c>) resolve at L2
    /// through the shared resolver — the tokens in force are the request/template's
    /// <c>tokenVocab ∪ defaultVocabulary</c>, NOT the shipping builder's
    /// <c>InlineTokenMap.coverBody</c>.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyDictionary<string, string>? Placeholders { get; init; }
}

/// <summary>
/// Locator for a Word-shaped cover template under the document's source directory. The bytes
/// are uploaded once per source-docx sha256 (alongside the source itself), so the assembler
/// can resolve the file from disk by sha alone. <c>Sha256</c> is the on-the-wire identifier;
/// <c>Path</c> is the resolved absolute path on the assemble agent (populated by the caller
/// after the sha lookup).
/// </summary>
public sealed record WordTemplateFile(string Sha256)
{
    /// <summary>
    /// Defaults to an empty string rather than null, so a locator built from Sha256 alone still has
    /// a non-null Path. Because the setter is init-only, setting Path after construction means
    /// making a copy with a `with` expression. Path also takes part in record equality, so two
    /// locators with the same Sha256 but different paths compare unequal.
    /// </summary>
    public string Path { get; init; } = "";
}
