using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// The body pipeline's PAGE/NUMPAGES pass-2 substitution, implemented on the
/// shared <see cref="FrameReflowResolver"/> protocol. A paragraph needs
/// resolution when it contains a page field; its inlines are substituted with
/// the real values, and a declined substitution is reported as a diagnostic.
/// </summary>
internal sealed class BodyPageFieldResolver : FrameReflowResolver
{
    /// <summary>
    /// Holds the page values used for every substitution this resolver performs.
    /// </summary>
    private PageFieldContext fields;

    public BodyPageFieldResolver(PageFieldContext fields, IBlockFlow flow, LayoutOptions options, LayoutContext ctx)
        : base(flow, options, ctx) => this.fields = fields;

    /// <summary>
    /// Only paragraphs that contain a page field are reflowed. All others keep their pass-1 result.
    /// </summary>
    protected override bool NeedsResolution(ParagraphModel paragraph) => FieldSubstitution.ContainsPageField(paragraph);

    protected override IReadOnlyList<Inline> Substitute(IReadOnlyList<Inline> inlines, HashSet<string> substitutedTexts) =>
        FieldSubstitution.SubstituteFields(inlines, fields, substitutedTexts);

    /// <summary>
    /// Reported once per diagnostic, not once per declined paragraph. The cached pass-1 text is
    /// what renders.
    /// </summary>
    protected override void OnSubstitutionDeclined(ParagraphFrame frame) =>
        Context.AddDiagnosticOnce(new Diagnostic(
            "body-page-field-reflow-declined",
            DiagnosticSeverity.Info,
            "A PAGE/NUMPAGES field in this BODY paragraph could not be substituted after pagination: the real value re-flows the paragraph to a different geometry than the cached result pass 1 reserved (a different line count, a float-wrap divergence, a different height, or a paragraph split across a page/column boundary), and adopting it would move the blocks already placed below. The stale cached result renders instead. See spec/features/fields.md.",
            frame.Paragraph.SourcePath));
}
