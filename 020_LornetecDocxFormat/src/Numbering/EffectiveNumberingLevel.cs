/*
 * Pairs a numbering level with whether its start value should be overridden.
 */
using Lornetec.Docx.Format.Utils;
using Lornetec.Docx.Schema;

namespace Lornetec.Docx.Format.Numbering;

public record EffectiveNumberingLevel(
    NumberingLevel Level,
    bool ShouldOverrideStart
);
