using Lornetec.Docx.Format;
using Lornetec.Docx.Format.Numbering;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Compare.Preprocessing.Steps.NumberingAlignment;

/// <summary>
/// See <see cref="NumberingLevelComparer"/> for more context as to why this is necessary. This provider returns the numbering levels
/// defined by the abstract numbering definition, without applying any overrides.
/// </summary>
internal class AbstractNumberingLevelProvider : ILevelProvider
{
    private readonly IReadOnlyDocxDocument _document;

    public AbstractNumberingLevelProvider(IReadOnlyDocxDocument document)
    {
        _document = document;
    }

    public NumberingLevel? GetLevel(string abstractNumId, string? ilvl)
    {
        // Throws if the abstract ID is unknown, but returns null for a level the definition does
        // not contain.
        return _document.MainDocxPart.AbstractNumberingDefinitions[abstractNumId]
            .Levels.GetOrDefault(ilvl);
    }
}

/// <summary>
/// See <see cref="NumberingLevelComparer"/> for more context as to why this is necessary. This provider returns the numbering levels
/// defined by the numbering definition's effective numbering level, applying the overrides and numbering styles.
/// </summary>
internal class EffectNumberingLevelProvider : ILevelProvider
{
    private readonly IReadOnlyDocxDocument _document;

    public EffectNumberingLevelProvider(IReadOnlyDocxDocument document)
    {
        _document = document;
    }

    /// <summary>
    /// Expects a num ID rather than an abstract ID, since overrides and numbering styles hang off
    /// the numbering definition.
    /// </summary>
    public NumberingLevel? GetLevel(string numId, string? ilvl)
    {
        // Null when no effective level resolves for ilvl, which the comparer turns into a null
        // key.
        return _document.MainDocxPart.NumberingDefinitions[numId]
            .EffectiveNumberingLevel(ilvl)?.Level;
    }
}
