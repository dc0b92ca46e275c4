/*
 * Wraps an immutable list of numbering levels with a map from instance level to list position, so
 * TryGet and GetOrDefault find a level without scanning the list.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Model.Numbering
{
	/// <summary>
	/// A collection of numbering levels, guaranteeing that each have a unique <see cref="NumberingLevel.InstanceLevel"/>.
	/// </summary>
	public class NumberingLevels : ImmutableList<NumberingLevel>
	{
		readonly Dictionary<int, int> byInstanceLevel;

		NumberingLevels(IReadOnlyList<NumberingLevel> levels) : base(levels)
		{
			// Stores list positions rather than levels, so a lookup goes back through the list
			// indexer.
			byInstanceLevel =
				levels
					. Select((lvl, i) => (lvl.InstanceLevel, i))
					. ToDictionaryIgnoringDoubles(x => x.InstanceLevel, x => x.i);
		}

		public static NumberingLevels From(IEnumerable<NumberingLevel> levels)
			=> new(levels as List<NumberingLevel> ?? levels.ToList());

		/// <inheritdoc cref="Dictionary{TKey,TValue}.TryGetValue"/>
		public bool TryGet(int ilvl, [NotNullWhen(true)] out NumberingLevel? numLvl)
		{
			if (byInstanceLevel.TryGetValue(ilvl, out var i)) {
				numLvl = this[i];
				return true;
			}

			numLvl = null;
			return false;
		}

		/// <inheritdoc cref="TryGet"/>
		public NumberingLevel? GetOrDefault(int ilvl)
		{
			// The bool result is ignored; numLvl is already null when the level is absent.
			TryGet(ilvl, out var numLvl);
			return numLvl;
		}
	}
}
