/*
 * Computes the number text for successive numbered paragraphs that share one abstract numbering
 * definition, with one counter for each of the nine levels 0 to 8. MoveNext advances the counter
 * for a paragraph's level. Skip moves the level position without counting. ResetAfterSectionBreak
 * clears all counters when the definition restarts after breaks. Moving to a level advances the
 * counters of any levels jumped over and resets deeper levels according to their restart setting.
 * Current expands the level's format string, replacing each %n with the formatted counter of level
 * n-1.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lornetec.Docx.Model.Ids;
using Lornetec.Docx.Model.Numbering.Ordinals;
using Lornetec.Docx.Model.Styles;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Diagnostics;

namespace Lornetec.Docx.Model.Numbering
{
	internal sealed class NumberingSequenceGenerator
	{
		NumberingPart numberingPart;
		StylesPart stylesPart;

		readonly bool restartAfterBreak;

		/// <summary>
		/// Numbering instances already met, so a start override is applied only on the first
		/// paragraph of each instance.
		/// </summary>
		readonly HashSet<NumId> seenNumDefinitions;
		readonly List<Counter> counters;

		/// <summary>
		/// Starts at -1 so that the first UpdateTo advances counters from level 0.
		/// </summary>
		int lastIlvl;

		public NumberingSequenceGenerator(
			AbstractNumberingDefinition abstractNum,
			NumberingPart numberingPart,
			StylesPart stylesPart
		)
		{
			this.numberingPart = numberingPart;
			this.stylesPart = stylesPart;

			restartAfterBreak = abstractNum.RestartNumberingAfterBreak;

			seenNumDefinitions = new HashSet<NumId>();
			// Nine counters cover levels 0 to 8; a higher instance level would be out of range.
			counters = Enumerable.Range(0, 9).Select(_ => new Counter()).ToList();
			lastIlvl = -1;
		}

		public bool MoveNext(EffectiveNumberingLevel effLevel, NumberingDefinition num)
		{
			int ilvl = effLevel.Level.InstanceLevel;

			UpdateTo(ilvl, num);

			// HashSet.Add returns true only the first time this NumId is added.
			bool isNewNum = seenNumDefinitions.Add(num.NumId);
			if (isNewNum && effLevel.ShouldOverrideStart)
			{
				counters[ilvl].Reset(effLevel.Level.Start);
			}

			counters[ilvl].MoveNext(effLevel.Level.Start);

			ResetFollowingLevels(ilvl, num);

			lastIlvl = ilvl;

			return true;
		}

		public void Skip(int ilvl, NumberingDefinition num)
		{
			UpdateTo(ilvl, num);
			ResetFollowingLevels(ilvl, num);
			lastIlvl = ilvl;
		}

		/// <summary>
		/// The loop starts at min(lastIlvl + 1, dstIlvl). Example: from level 0 to level 2 it
		/// advances level 1 once, while moving to the same or a shallower level advances nothing.
		/// </summary>
		void UpdateTo(int dstIlvl, NumberingDefinition num)
		{
			// bump any counters at levels we jump over
			for (int i = Math.Min(lastIlvl + 1, dstIlvl); i < dstIlvl; i++)
			{
				NumberingLevel level = num.GetEffectiveNumberingLevel(i, numberingPart, stylesPart).Level;
				counters[i].MoveNext(level.Start);
			}
		}

		/// <summary>
		/// Example: after level 0, a level 2 with LevelRestart 1 is reset because 0 &lt; 1; after
		/// level 1 it is not, because 1 &lt; 1 is false.
		/// </summary>
		void ResetFollowingLevels(int ilvl, NumberingDefinition num)
		{
			for (int i = ilvl + 1; i < counters.Count; i++)
			{
				NumberingLevel level = num.GetEffectiveNumberingLevel(i, numberingPart, stylesPart).Level;

				// if the level we just did specifies a level reset to
				// this level, then reset the counter to its starting value
				if (ilvl < level.LevelRestart)
				{
					counters[i].Reset(level.Start);
				}
			}
		}

		public string? Current(
			EffectiveNumberingLevel effLevel,
			NumberingDefinition num)
		{
			// The None format gives null, meaning no number text at all, as opposed to an empty
			// string.
			switch (effLevel.Level.Format) {
				case OrdinalFormat.None:
					return null;

				default:
					return FormatOrdinal(effLevel.Level, num);
			}
		}

		public void ResetAfterSectionBreak()
		{
			if (!restartAfterBreak)
			{
				return;
			}

			foreach (Counter counter in counters)
			{
				counter.Reset(null);
			}
		}

		/// <summary>
		/// Example: "%1.%2" at level 1, with decimal counters 3 and 2, gives "3.2".
		/// </summary>
		string FormatOrdinal(NumberingLevel level, NumberingDefinition num)
		{
			string template = level.FormatString;

			var sb = new System.Text.StringBuilder();

			using var e = template.GetEnumerator();

			while (e.MoveNext())
			{
				char c = e.Current;

				if (c != '%')
				{
					sb.Append(c);
					continue;
				}

				if (!e.MoveNext())
				{
					// trailing % on string, not particularly interesting,
					// so just ignore it
					sb.Append('%');
					break;
				}

				char next = e.Current;
				if (!char.IsAsciiDigit(next))
				{
					// not a level placeholder, so keep both chars as-is
					sb.Append('%');
					sb.Append(next);
					continue;
				}

				// %0 passes IsAsciiDigit but fails this assertion; HasValidFormat can detect such
				// strings beforehand.
				int i = next - '0';
				Assert.That(i >= 1 && i <= 9, "1 <= i <= 9");

				string ordinal = FormatOrdinal(i, level, num);
				sb.Append(ordinal);
			}

			return sb.ToString();
		}

		/// <summary>
		/// Uses the same %n scan as FormatOrdinal and returns false only for %0, the one digit
		/// outside 1 to 9.
		/// </summary>
		public static bool HasValidFormat(EffectiveNumberingLevel level)
		{
			using var e = level.Level.FormatString.GetEnumerator();
			while (e.MoveNext())
			{
				char c = e.Current;

				if (c != '%')
				{
					continue;
				}

				if (!e.MoveNext())
				{
					break;
				}

				if (!char.IsAsciiDigit(e.Current))
				{
					continue;
				}

				int i = e.Current - '0';
				if (i < 1 || i > 9)
				{
					return false;
				}
			}

			return true;
		}

		string FormatOrdinal(int formatIdx, NumberingLevel level, NumberingDefinition num)
		{
			formatIdx -= 1;
			// Placeholders for levels deeper than the one being formatted produce nothing; for
			// example, %3 at level 1 gives an empty string.
			if (formatIdx > level.InstanceLevel)
			{
				return string.Empty;
			}

			Counter counter = counters[formatIdx];

			// legal numbers don't adhere to format, always use decimal format
			if (level.IsLegal)
			{
				return counter.Current.ToString(CultureInfo.InvariantCulture);
			}

			// The level's own placeholder uses its own format; a shallower placeholder uses that
			// level's effective format from this numbering instance.
			Ordinal ordinal = OrdinalFactory.Create(
				formatIdx == level.InstanceLevel
					? level.Format
					: num.GetEffectiveNumberingLevel(formatIdx, numberingPart, stylesPart).Level.Format
			);

			// Formats such as Bullet return null, which becomes an empty string here.
			return ordinal.At(counter.Current) ?? string.Empty;
		}
	}
}
