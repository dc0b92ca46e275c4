/*
 * Holds an immutable list of numbering level overrides and indexes them by instance level for
 * direct lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Model.Numbering
{
	public class NumberingLevelOverrides : ImmutableList<NumberingLevelOverride>
	{
		readonly Dictionary<int, NumberingLevelOverride> byInstanceLevel;

		NumberingLevelOverrides(IEnumerable<NumberingLevelOverride> levelOverrides) : base(levelOverrides)
		{
			// ToDictionary throws if two overrides share an instance level, so duplicates fail at
			// construction.
			byInstanceLevel = this.ToDictionary(lo => lo.InstanceLevel);
		}

		public static NumberingLevelOverrides From(IEnumerable<NumberingLevelOverride> levelOverrides)
			=> new(levelOverrides);

		public static NumberingLevelOverrides Empty
			=> From(Array.Empty<NumberingLevelOverride>());

		/// <summary>
		/// Returns null when level i has no override, instead of throwing.
		/// </summary>
		public NumberingLevelOverride? this[int i]
			=> byInstanceLevel.GetValueOrDefault(i);
	}
}
