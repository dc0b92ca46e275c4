using Lornetec.Docx.Model.Ids;

namespace Lornetec.Docx.Model.Numbering;

// NumberingDefinition itself is built from NumberingDefinition.2.cs (the fuller copy, with the
// NumId, DurableId and level overrides the parser fills in); the older two-field copy left here
// was a repeat of it.

/// <summary>
/// Pairs a resolved level with a flag telling whether its start value must replace the running
/// count.
/// </summary>
public sealed record EffectiveNumberingLevel(NumberingLevel Level, bool ShouldOverrideStart);
