using Lornetec.Docx.Layout.Model;
using Lornetec.Metafile.Abstractions;

namespace Lornetec.Docx.Rendering;

/// <summary>
/// The renderer's run-level structured findings.
/// </summary>
internal sealed class RenderDiagnostics
{
    /// <summary>
    /// Finding code for a metafile the decoder could not parse. A metafile that decoded and failed only to play is
    /// the sibling <see cref="MetafileUnsupportedCode"/>.
    /// </summary>
    internal const string MetafileUndecodableCode = "render-metafile-undecodable";

    /// <summary>
    /// Finding code for a decoded metafile the renderer could not play.
    /// </summary>
    internal const string MetafileUnsupportedCode = "render-metafile-unsupported";

    /// <summary>
    /// Finding code for a configured renderer the registry does not recognize.
    /// </summary>
    internal const string MetafileRendererUnknownCode = "render-metafile-renderer-unknown";

    /// <summary>
    /// Finding code for a run that escaped into the page overflow band.
    /// </summary>
    internal const string OffPageFallbackCode = "render-pdf-off-page-fallback";

    /// <summary>
    /// Finding code for a picture placeholder emitted by the HTML renderer.
    /// </summary>
    internal const string HtmlImagePlaceholderCode = "render-html-image-placeholder";

    // A finding carries these reasons and whole documents are rendered, so each per-format list is bounded.
    private const int MaxQuotedReasons = 3;

    private const int MaxUnsupportedReasons = 8;
    private readonly System.Threading.Lock gate = new();
    private readonly Dictionary<string, FormatTally> metafileFailures = new(StringComparer.Ordinal);
    private readonly Dictionary<string, UnsupportedTally> metafileUnsupported = new(StringComparer.Ordinal);
    private readonly Dictionary<string, FormatTally> htmlPlaceholders = new(StringComparer.Ordinal);
    private bool metafileSeen;
    private string? offPageFallbackReason;
    private string? unrecognizedRendererSetting;

    /// <summary>Initializes a new instance of the <see cref="RenderDiagnostics"/> class.</summary>
    public RenderDiagnostics()
    {
    }

    /// <summary>Records the raw <c>DOCX_RENDER_METAFILE_RENDERER</c> value when it names no renderer.</summary>
    /// <param name="unrecognizedRendererSetting">The raw renderer setting the registry did not recognize.</param>
    public RenderDiagnostics(string? unrecognizedRendererSetting)
    {
        this.unrecognizedRendererSetting = unrecognizedRendererSetting;
    }

    /// <summary>Records that a run left the page extent and was drawn in the overflow band.</summary>
    /// <param name="reason">Why the run escaped onto the fallback geometry path.</param>
    public void NoteOffPageFallback(string reason)
    {
        // The first reason recorded is kept and later ones are ignored, so one finding covers the
        // whole run.
        this.offPageFallbackReason ??= reason;
    }

    /// <summary>Records the outcome of one metafile placement that reached the renderer.</summary>
    /// <param name="image">The placement that was played.</param>
    /// <param name="result">What the renderer reported back.</param>
    /// <param name="colorLayer">Whether the placement is the colour pass of a layered drawing.</param>
    public void NoteMetafilePlayed(ImageRef image, MetafilePlayResult result, bool colorLayer)
    {
        // Set before the failure test, so a cleanly played metafile still makes ToDiagnostics
        // return a list, possibly empty, instead of null.
        this.metafileSeen = true;
        var reasons = result.UnsupportedReasons;
        // A placement counts as failed when the renderer drew nothing but skipped something, or
        // when it named any unsupported reason; a partly drawn picture with reasons is therefore
        // still tallied.
        var failed = result is { ObjectsRendered: 0, ObjectsSkipped: > 0 } || reasons.Count > 0;
        if (!failed)
        {
            return;
        }

        // The reasons are copied out before the lock so that only the tally update runs under it.
        var collected = new List<string>(reasons.Count);
        for (var index = 0; index < reasons.Count; index++)
        {
            collected.Add(reasons[index]);
        }

        // A drawing that played no objects names no reason itself, so one is supplied or the missing shape is never
        // attributed.
        if (collected.Count == 0)
        {
            collected.Add("renderer played no objects without reporting a reason");
        }

        lock (this.gate)
        {
            var format = result.Format.ToString();
            // The tally is fetched or created and then written back under the same lock, so
            // concurrent notes for one format cannot lose a count.
            var tally = this.metafileUnsupported.GetValueOrDefault(format) ?? new UnsupportedTally();
            tally.Placements++;
            tally.Images.Add(image.ContentSha256);
            foreach (var reason in collected)
            {
                // Known reasons keep counting after the cap, so the ranking in
                // UnsupportedDiagnostic reflects frequency; only new reasons past eight are
                // dropped.
                if (tally.Reasons.TryGetValue(reason, out var count))
                {
                    tally.Reasons[reason] = count + 1;
                }
                else if (tally.Reasons.Count < MaxUnsupportedReasons)
                {
                    tally.Reasons[reason] = 1;
                }
            }

            this.metafileUnsupported[format] = tally;
        }
    }

    /// <summary>Records a picture placeholder the HTML renderer emitted.</summary>
    /// <param name="image">The placed picture.</param>
    public void NoteHtmlImagePlaceholder(ImageRef image)
    {
        lock (this.gate)
        {
            var tally = this.htmlPlaceholders.GetValueOrDefault(image.ContentType) ?? new FormatTally();
            tally.Placements++;
            tally.Images.Add(image.ContentSha256);
            this.htmlPlaceholders[image.ContentType] = tally;
        }
    }

    /// <summary>Records a metafile the decoder could not parse and the renderer therefore never saw.</summary>
    /// <param name="image">The picture the package could not be decoded from.</param>
    /// <param name="reason">What the decoder reported.</param>
    public void NoteUndecodableMetafile(ImageRef image, string reason)
    {
        this.metafileSeen = true;
        lock (this.gate)
        {
            // The key is prefixed with "Undecodable" so decode failures sort and report apart from
            // formats that decoded but failed to play.
            var fallback = DiagnosticFormat.Name(DiagnosticFormat.Classify(image.ContentType));
            var format = $"Undecodable {fallback}";
            var tally = this.metafileFailures.GetValueOrDefault(format) ?? new FormatTally();
            tally.Placements++;
            tally.Images.Add(image.ContentSha256);
            // Only the first three distinct reasons are kept, in arrival order; duplicates never
            // take a slot.
            if (tally.Reasons.Count < MaxQuotedReasons && !tally.Reasons.Contains(reason))
            {
                tally.Reasons.Add(reason);
            }

            this.metafileFailures[format] = tally;
        }
    }

    /// <summary>Renders what the run has counted so far.</summary>
    /// <returns>The diagnostics, or none when nothing was found.</returns>
    public IReadOnlyList<Diagnostic>? ToDiagnostics()
    {
        // Null means nothing to report; the renderer-setting finding alone does not produce a list
        // here.
        if (this.offPageFallbackReason is null && !this.metafileSeen && this.htmlPlaceholders.Count == 0)
        {
            return null;
        }

        var findings = new List<Diagnostic>();
        if (this.offPageFallbackReason is not null)
        {
            findings.AddRange(this.OffPageFallbackDiagnostic());
        }

        // This finding depends only on the constructor argument, so it is emitted whenever any
        // other finding triggers output.
        findings.AddRange(this.RendererSettingDiagnostic());
        lock (this.gate)
        {
            // Ordinal ordering by format key keeps the finding order the same from run to run
            // regardless of dictionary order.
            foreach (var pair in this.metafileFailures.OrderBy(entry => entry.Key, StringComparer.Ordinal))
            {
                findings.Add(MetafileDiagnostic(pair.Key, pair.Value));
            }

            foreach (var pair in this.metafileUnsupported.OrderBy(entry => entry.Key, StringComparer.Ordinal))
            {
                findings.Add(UnsupportedDiagnostic(pair.Key, pair.Value));
            }

            foreach (var pair in this.htmlPlaceholders.OrderBy(entry => entry.Key, StringComparer.Ordinal))
            {
                findings.Add(new Diagnostic(
                    HtmlImagePlaceholderCode,
                    DiagnosticSeverity.Info,
                    $"{pair.Key} pictures are not carried into the HTML output (distinct images: "
                        + $"{pair.Value.Images.Count}, placements: {pair.Value.Placements}); each is emitted as a "
                        + "picture placeholder instead."));
            }
        }

        return findings;
    }

    private IEnumerable<Diagnostic> OffPageFallbackDiagnostic()
    {
        yield return new Diagnostic(
            OffPageFallbackCode,
            DiagnosticSeverity.Warning,
            $"A run was placed outside the page and drawn in the overflow band ({this.offPageFallbackReason}). The "
                + "output records the band as page height; its real geometry also lives in render/fallbacks.json.");
    }

    private IEnumerable<Diagnostic> RendererSettingDiagnostic()
    {
        if (this.unrecognizedRendererSetting is null)
        {
            yield break;
        }

        yield return new(
            MetafileRendererUnknownCode,
            DiagnosticSeverity.Info,
            $"Ignored unrecognized {Painting.MetafileRendererSetting.VariableName}={this.unrecognizedRendererSetting}; metafiles "
                + "render with the default engine.");
    }

    private static Diagnostic MetafileDiagnostic(string format, FormatTally tally)
    {
        return new(
            MetafileUndecodableCode,
            DiagnosticSeverity.Error,
            $"{format} content could not be decoded (distinct images: {tally.Images.Count}, placements: "
                + $"{tally.Placements}); the renderer never saw it. Examples: {string.Join("; ", tally.Reasons)}.");
    }

    private static Diagnostic UnsupportedDiagnostic(string format, UnsupportedTally tally)
    {
        var reasons = new string[tally.Reasons.Count];
        var matched = 0;
        // Most frequent reasons come first, with ordinal ties broken by text, so the quoted
        // examples are stable. For counts {b:5, a:5, c:2} the order is a, b, c.
        foreach (var pair in tally.Reasons
            .OrderByDescending(entry => entry.Value)
            .ThenBy(entry => entry.Key, StringComparer.Ordinal))
        {
            reasons[matched] = pair.Key;
            matched++;
        }

        // At most three reasons are quoted even though up to eight are counted.
        var examples = string.Join("; ", reasons, 0, Math.Min(matched, MaxQuotedReasons));

        return new Diagnostic(
            MetafileUnsupportedCode,
            DiagnosticSeverity.Info,
            $"{format} content uses unsupported {(matched > 1 ? "features" : "a feature")} (distinct images: "
                + $"{tally.Images.Count}, placements: {tally.Placements}). The renderer does not draw them, so those "
                + "shapes are omitted or partial. Examples: " + examples + ".");
    }

    /// <summary>
    /// Images counts distinct pictures and Placements counts every placement, so one picture placed
    /// twice gives 1 and 2.
    /// </summary>
    private sealed class UnsupportedTally
    {
        public int Placements;
        public readonly HashSet<byte[]> Images = [];
        public readonly Dictionary<string, int> Reasons = new(StringComparer.Ordinal);
    }

    /// <summary>
    /// Reasons here is a plain list because decode failures quote examples without ranking them.
    /// </summary>
    private sealed class FormatTally
    {
        public int Placements;
        public readonly HashSet<byte[]> Images = [];
        public readonly List<string> Reasons = [];
    }
}
