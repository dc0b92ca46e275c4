using System.Text;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;

namespace Lornetec.Docx.Layout.Parsing;

/// <summary>
/// Resolves a field's current value for layout (DOCPROPERTY/DOCVARIABLE from
/// the document metadata, the cached closing-run result otherwise), while
/// reporting enough shape for edit-time attribution: the evaluated
/// sub-expression of an evaluated <c>IF</c> (so a caret at the end of an
/// inserted branch is detected), and the live value a property/variable
/// substitution would produce, set apart from <see cref="FieldValue.Text"/>
/// when the cached result is kept. This is a local operation on the
/// instruction text and the closing result.
/// </summary>
internal sealed class FieldValueResolver
{
    // Metadata travels as an explicit dependency parameter: no ambient
    // dynamic state, nothing to disturb.
    private readonly DocumentProperties _documentProperties;
    private readonly bool _storyUpdatesFieldsOnLayout;

    /// <summary>
    /// The flag is the story-level layout knob; when set, only a locked field keeps its cached
    /// result and the live metadata value wins otherwise.
    /// </summary>
    public FieldValueResolver(DocumentProperties documentProperties, bool storyUpdatesFieldsOnLayout)
    {
        _documentProperties = documentProperties;
        _storyUpdatesFieldsOnLayout = storyUpdatesFieldsOnLayout;
    }

    /// <summary>
    /// Resolves instruction text against the document metadata, with the cached
    /// closing-run result as the fallback everywhere else. <paramref name="cachedResult"/>
    /// is a delegate because only some paths consult the cache — an
    /// unconditional parameter would recompute the flatten walks per field.
    /// </summary>
    public FieldValue Resolve(string instruction, Func<CachedFieldResult> cachedResult, FieldFlags flags = default)
    {
        // Memoized across the chain: the keep-cache test and the returned
        // value both read the closing run; compute it once.
        CachedFieldResult? flattened = null;

        // The delegate runs at most once per Resolve call, and only on a path that reads the
        // cache; an IF branch or a non-kept substitution returns without flattening the field at
        // all.
        CachedFieldResult Cached() => flattened ??= cachedResult();

        // Spans and texts are kept in step by index, so a branch index from the evaluator can be
        // mapped back to the source offsets of that token.
        List<TokenSpan> tokenSpans = FieldInstructionParser.ScanTokenSpans(instruction, true);
        var tokens = new List<string>(tokenSpans.Count);
        foreach (TokenSpan span in tokenSpans)
            tokens.Add(span.Text);

        if (IfFieldEvaluator.IsIfInstruction(tokens))
        {
            int? branch = IfFieldEvaluator.SelectedBranch(tokens);
            // A null branch means the IF could not be evaluated, so resolution falls through to
            // the property and cached-result paths as for any other field.
            if (branch is { } index)
            {
                // An out-of-range index means the selected branch could not be
                // recovered as a token; the IF then evaluates to empty text.
                if (index < tokenSpans.Count)
                {
                    TokenSpan span = tokenSpans[index];
                    // BranchStart and BranchEnd let edit-time attribution see a caret sitting at
                    // the end of the inserted branch text.
                    return new FieldValue(span.Text, "if", true) { BranchStart = span.Start, BranchEnd = span.End };
                }

                return new FieldValue(string.Empty, "if", true);
            }
        }

        // Metadata substitution applies when the field would be
        // refreshed anyway — the story-level layout knob, update-on-open in the
        // settings, or a dirty field — unless the field is locked; an
        // unreliable cache also yields to the metadata. Otherwise the cached
        // result keeps the round-trip ground truth and the metadata value is
        // reported apart as LiveFallback.
        if (TryPropertySubstitution(tokens, out string substitution))
        {
            // Cached is handed over as a delegate so the reliability check only flattens the field
            // when the locked or no-refresh test has already passed.
            if (!KeepsCachedResult(flags, Cached))
                return new FieldValue(substitution, "docProperty", true);

            // The cached text stays the displayed value and the metadata value travels in
            // LiveFallback, so callers can compare the two without losing the stored result.
            return new FieldValue(Cached().Text, string.Empty, false) { LiveFallback = substitution };
        }

        // Any other field type, or a property name the metadata lacks, shows the stored result
        // unchanged.
        return new FieldValue(Cached().Text, string.Empty, false);
    }

    // Per-part per-field knob: each part's settings are re-read when the
    // resolver is built against that part, so flags ride the instruction call
    // explicitly — no ambient state.
    private bool KeepsCachedResult(FieldFlags flags, Func<CachedFieldResult> cached) =>
        (flags.Locked || (!_storyUpdatesFieldsOnLayout
            && !_documentProperties.UpdateFieldsOnOpen && !flags.Dirty))
        && cached().IsReliable;

    // Nested fields resolve like top-level ones, with a plain cached string
    // as the fallback.
    public string? EvaluateNestedField(string instruction, Func<string> cachedResult) =>
        Resolve(instruction, () => ClosingResult(cachedResult())).Text;

    // The editable path evaluates the same instruction against the same live
    // metadata the generic path does: a DOCPROPERTY/DOCVARIABLE simple field's
    // Text is its cache, frequently stale once metadata moves, and the
    // exemption rule and the pre-crediting rule would otherwise diverge from the
    // displayed run, re-attributing a bare caret onto the unchanged
    // predecessor.
    public string SimpleFieldValue(SimpleField field, string instruction) =>
        Resolve(instruction, () => new CachedFieldResult(FlattenText(field), HasRenderableText(field)), FieldFlagsOf(field)).Text;

    /// <summary>
    /// The value-with-step form for a <see cref="SimpleField"/>
    /// (<c>fldSimple</c>): <see cref="Resolve"/> over the raw instruction with
    /// the field's flattened text (<see cref="FlattenText"/>) as the cached
    /// result, given the field's lock/dirty flags. Sites holding a
    /// <see cref="SimpleField"/> take this; raw-instruction call sites keep
    /// <see cref="EvaluateNestedField"/> / <see cref="Resolve"/>.
    /// </summary>
    public FieldValue ResolveSimpleField(SimpleField field, string instruction) =>
        Resolve(instruction, () => new CachedFieldResult(FlattenText(field), HasRenderableText(field)), FieldFlagsOf(field));

    /// <summary>
    /// An absent or unparsable lock or dirty attribute counts as off, so such a field can still
    /// take the live metadata value.
    /// </summary>
    public static FieldFlags FieldFlagsOf(SimpleField field) => new(
        Locked: OoxmlToken.OnOff(field.FieldLock) ?? false,
        Dirty: OoxmlToken.OnOff(field.Dirty) ?? false);

    // A plain cached string renders when it is not empty.
    private static CachedFieldResult ClosingResult(string cachedText) =>
        new(cachedText, IsReliable: cachedText.Length > 0);

    // Literal flattening of every non-empty w:t under the field.
    private static string FlattenText(SimpleField field)
    {
        var builder = new StringBuilder();
        foreach (OpenXmlElement element in field.Descendants())
        {
            // Only w:t text is gathered; deleted text is a different element and never enters the
            // flattened result.
            if (element is DocumentFormat.OpenXml.Wordprocessing.Text text && text.Text is { Length: > 0 } value)
                builder.Append(value);
        }

        return builder.ToString();
    }

    /// <summary>
    /// <c>DOCPROPERTY</c>/<c>DOCVARIABLE</c> (case-insensitive, first reference
    /// token wins) over the custom properties and settings-level variables.
    /// Returns whether the metadata holds a value for the referenced name,
    /// with that value in <paramref name="value"/>.
    /// </summary>
    private bool TryPropertySubstitution(IReadOnlyList<string> tokens, out string value)
    {
        value = string.Empty;
        // Empty metadata short-circuits before any token work; the keyword test ignores case, so
        // "docproperty" and "DocVariable" both match.
        if (_documentProperties.IsEmpty
            || tokens.Count == 0 || !string.Equals(tokens[0], "DOCPROPERTY", StringComparison.OrdinalIgnoreCase) && !string.Equals(tokens[0], "DOCVARIABLE", StringComparison.OrdinalIgnoreCase))
            return false;

        string? key = FieldInstructionParser.ReferenceTarget(tokens);
        // DOCPROPERTY reads the properties and DOCVARIABLE the variables; a name missing from the
        // relevant store yields false and the cached result is used instead.
        if (key is null || (string.Equals(tokens[0], "DOCPROPERTY", StringComparison.OrdinalIgnoreCase) ? _documentProperties.Property(key) : _documentProperties.Variable(key)) is not { } resolved)
            return false;

        value = resolved;
        return true;
    }

    /// <summary>
    /// Whether the field's cached text renders: some non-empty text and no
    /// deleted or moved-away content anywhere under the field.
    /// </summary>
    private static bool HasRenderableText(SimpleField field)
    {
        bool hasText = false;
        foreach (OpenXmlElement element in field.Descendants())
        {
            // Any tracked deletion or move-away under the field makes the whole cached result
            // unreliable, even when other visible text is present.
            if (element is DeletedRun or DocumentFormat.OpenXml.Wordprocessing.MoveFromRun or DeletedText or DeletedFieldCode)
                return false;
            if (element is DocumentFormat.OpenXml.Wordprocessing.Text text && text.Text is { Length: > 0 })
                hasText = true;
        }

        return hasText;
    }
}
