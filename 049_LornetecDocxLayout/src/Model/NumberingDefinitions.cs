namespace Lornetec.Docx.Layout.Model;

using System.Collections.Frozen;

/// <summary>
/// Numbering definitions read from <c>numbering.xml</c>.
/// <see cref="AbstractNumbers"/> holds <c>&lt;w:abstractNum&gt;</c> entries keyed by
/// <c>&lt;w:abstractNumId&gt;</c>; <see cref="Numbers"/> holds <c>&lt;w:num&gt;</c> entries keyed by
/// <c>&lt;w:numId&gt;</c>.
/// </summary>
public sealed class NumberingDefinitions
{
    private readonly IReadOnlyDictionary<int, AbstractNumberingDefinition> _abstractNumbers;
    private readonly IReadOnlyDictionary<int, NumberingInstanceDefinition> _numbers;

    // Singleton empty instance for the case where a document has no numbering part.
    private static readonly NumberingDefinitions _empty = new(
        FrozenDictionary<int, AbstractNumberingDefinition>.Empty,
        FrozenDictionary<int, NumberingInstanceDefinition>.Empty);

    /// <summary>Initializes a new instance with the given <c>&lt;w:abstractNum&gt;</c> and <c>&lt;w:num&gt;</c> maps.</summary>
    public NumberingDefinitions(
        IReadOnlyDictionary<int, AbstractNumberingDefinition> abstractNumbers,
        IReadOnlyDictionary<int, NumberingInstanceDefinition> numbers)
    {
        // The maps are stored as given, not copied, so later changes by the caller show through
        // this instance.
        this._abstractNumbers = abstractNumbers;
        this._numbers = numbers;
    }

    /// <summary>The singleton empty <see cref="NumberingDefinitions"/> (no <c>&lt;w:abstractNum&gt;</c> or <c>&lt;w:num&gt;</c> entries).</summary>
    public static NumberingDefinitions Empty { get => _empty; }

    /// <summary><c>true</c> when there are no <c>&lt;w:num&gt;</c> entries.</summary>
    public bool IsEmpty => this._numbers.Count == 0;

    /// <summary>
    /// Parsed <c>&lt;w:abstractNum&gt;</c> definitions keyed by <c>&lt;w:abstractNumId&gt;</c>.
    /// </summary>
    public IReadOnlyDictionary<int, AbstractNumberingDefinition> AbstractNumbers { get => this._abstractNumbers; }

    /// <summary>
    /// Parsed <c>&lt;w:num&gt;</c> instances keyed by <c>&lt;w:numId&gt;</c> (the values that paragraphs reference via
    /// <c>&lt;w:numPr&gt;/&lt;w:numId&gt;</c>).
    /// </summary>
    public IReadOnlyDictionary<int, NumberingInstanceDefinition> Numbers { get => this._numbers; }

    /// <summary>
    /// Returns the <c>&lt;w:abstractNumId&gt;</c> referenced by the given <c>&lt;w:num&gt;</c>, or <c>null</c> when
    /// <paramref name="numId"/> isn't defined.
    /// </summary>
    /// <param name="numId">The instance-level <c>&lt;w:numId&gt;</c> to look up.</param>
    internal int? GetAbstractNumId(int numId) =>
        this._numbers.TryGetValue(numId, out NumberingInstanceDefinition? inst)
            ? inst.AbstractNumId
            : null;

    /// <summary>
    /// Looks up the <c>&lt;w:abstractNumId&gt;</c> for an abstract numbering by its <c>&lt;w:name w:val="…"/&gt;</c> value.
    /// When several abstract numberings share the name, the lowest id wins; returns <c>null</c> when none matches.
    /// </summary>
    /// <param name="name">The <c>&lt;w:name w:val="…"/&gt;</c> value to match against (case-insensitively).</param>
    internal int? GetAbstractNumIdByName(string name)
    {
        int? match = null;
        // Dictionary order is not defined, so the lowest id is kept explicitly to make duplicate
        // names resolve the same way every time.
        foreach ((int abstractNumId, AbstractNumberingDefinition abs) in this._abstractNumbers)
        {
            // Entries without a name are skipped even when the requested name is empty; the
            // comparison ignores case.
            if (abs.Name is not null && string.Equals(abs.Name, name, StringComparison.OrdinalIgnoreCase))
                if (match is null || abstractNumId < match.Value)
                    match = abstractNumId;
        }

        return match;
    }

    /// <summary>
    /// Looks up the <see cref="NumberingLevel"/> for <paramref name="numId"/> at <paramref name="level"/> (0-based, 0..8) and
    /// returns it with the <c>&lt;w:num&gt;</c>'s level override for that depth applied. Returns <c>null</c> when the
    /// numId or the referenced abstractNum is missing, or when neither the level nor an override for it exists.
    /// </summary>
    /// <param name="numId">The instance-level <c>&lt;w:numId&gt;</c> referenced by a list-item paragraph.</param>
    /// <param name="level">0-based depth (0..8) within the resolved abstract level array.</param>
    /// <summary>
    /// Whether the <c>&lt;w:num&gt;</c> overrides the level's start with a <c>&lt;w:startOverride&gt;</c>.
    /// </summary>
    public bool HasStartOverride(int numId, int level) =>
        this._numbers.TryGetValue(numId, out NumberingInstanceDefinition? inst)
        && inst.Overrides.TryGetValue(level, out LevelOverride? levelOverride)
        && levelOverride.StartOverride is not null;

    public NumberingLevel? GetLevel(int numId, int level)
    {
        if (!this._numbers.TryGetValue(numId, out NumberingInstanceDefinition? inst))
        {
            return null;
        }

        // A w:num that points at an undefined abstractNumId resolves to no level rather than
        // throwing.
        if (!this._abstractNumbers.TryGetValue(inst.AbstractNumId, out AbstractNumberingDefinition? abs))
        {
            return null;
        }

        // A missing level and a missing override both become null here, so an override can supply
        // a depth the abstract definition never declared.
        return OverlayLevel(abs.Levels.GetValueOrDefault(level), inst.Overrides.GetValueOrDefault(level));
    }

    // The effective level for one abstract level plus an optional <w:lvlOverride>: the override's
    // <w:lvl> replaces the definition outright, and its <w:startOverride> only redirects the counter
    // seed — <w:lvlOverride> does not merge. A lone <w:startOverride> keeps the definition's
    // representation and only rewrites its start. Null only when neither exists, so callers fall to
    // their own defaults.
    internal static NumberingLevel? OverlayLevel(NumberingLevel? abstractLevel, LevelOverride? levelOverride)
    {
        var replaced = levelOverride?.Level;
        if (replaced is not null)
        {
            // A replacing level still takes the start override when both are present, so a
            // w:startOverride wins over the replacing level's own w:start.
            return levelOverride!.StartOverride is { } replacedStart
                ? replaced with { Start = replacedStart }
                : replaced;
        }

        // Without a replacing level, the definition must exist for a lone start override to apply;
        // a start override with nothing to apply to yields null.
        if (abstractLevel is null)
        {
            return null;
        }

        return levelOverride?.StartOverride is { } start
            ? abstractLevel with { Start = start }
            : abstractLevel;
    }
}
