using System;
using System.Collections.Generic;
using Lornetec.Bind.Engine.Settings;
using Lornetec.Bind.Text;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Views;

/// <summary>
/// The caller-owned inputs to the per-bookmark prepare-time validation:
/// the per-<c>(document, slot)</c> text and preparation access, the final
/// note, the page limit and the configured find patterns.
/// </summary>
internal sealed record ValidationInputs
{
    /// <summary>Resolves the document text at a slot's mark ordinal.</summary>
    public Func<string, int, DocumentText> TextOf { get; init; } = static (_, _) => null;

    /// <summary>
    /// Resolves the resolved preparation view at a slot's mark ordinal.
    /// </summary>
    public Func<string, int, PrepareChangedEvent> PreparationOf { get; init; } = static (_, _) => null;

    /// <summary>
    /// The page limit, or <c>null</c> when none applies.
    /// </summary>
    public int? PageLimit { get; init; } = null;

    /// <summary>The document's final note, if any.</summary>
    public string FinalNote { get; init; }

    /// <summary>The configured find patterns.</summary>
    public FindPatterns Patterns { get; init; } = BindSettingsStore.FindPatternsOf(null);

    /// <summary>
    /// The current <see cref="RulePackLibraryNoteDto"/> per rule pack.
    /// </summary>
    public System.Func<RulePack, RulePackLibraryNoteDto> NoteOf { get; init; }
        = static (p) => null;

    /// <summary>
    /// Whether updates are allowed in receiving documents.
    /// </summary>
    public bool AllowUpdateInMatter { get; init; } = true;

    /// <summary>
    /// The link diagnostics the import wrote.
    /// </summary>
    public IReadOnlyList<LinkWarningDto> LinkWarnings { get; init; } = [];

    /// <summary>
    /// The field-term validation issues applied at validation time.
    /// </summary>
    public IReadOnlyList<ValidationIssueDto> FieldTerms { get; init; } = [];
}
