/*
 * Pairs a resolved numbering level with its definition's start-override flag.
 */
using Lornetec.Docx.Model.Ids;

namespace Lornetec.Docx.Model.Numbering;

public sealed record EffectiveNumberingLevel(NumberingLevel Level, bool ShouldOverrideStart);
