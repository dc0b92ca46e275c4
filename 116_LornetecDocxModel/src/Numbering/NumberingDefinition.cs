using Lornetec.Docx.Model.Ids;

namespace Lornetec.Docx.Model.Numbering;

/// <summary>
/// Either the <see cref="AbstractNumbering"/> or the <see cref="NumberingInstance.ConcretizedAbstractNumbering"/> used for <see cref="NumberingInstance"/>.
/// </summary>
/// <param name="LevelOverrides">Merge into each level with matching ilvl.</param>
public sealed record NumberingDefinition(
	AbstractNumberingDefinition AbstractNumbering,
	Dictionary<int, NumberingLevelOverride>? LevelOverrides);

/// <summary>
/// Pairs a resolved level with a flag telling whether its start value must replace the running
/// count.
/// </summary>
public sealed record EffectiveNumberingLevel(NumberingLevel Level, bool ShouldOverrideStart);
