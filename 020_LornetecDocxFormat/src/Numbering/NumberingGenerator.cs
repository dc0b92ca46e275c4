/*
 * Produces list numbers for one abstract numbering definition by keeping one counter per level, 0
 * to 8, across the items that use it. For each item, MoveNext first advances any shallower levels
 * skipped since the previous item. It then applies a start override the first time a numId is
 * seen, advances the item's own level and resets deeper levels whose restart setting asks for it.
 * Skip does the same bookkeeping without advancing. Current expands the level's text template,
 * replacing each %n with counter n-1 rendered in an ordinal format.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Docx.Format.Numbering.Ordinals;

namespace Lornetec.Docx.Format.Numbering
{
    public sealed class NumberingGenerator
    {
        private readonly bool               _restart;
        /// <summary>
        /// NumIds that have already produced an item; only the first item of each numId can apply a
        /// start override, whatever its level.
        /// </summary>
        private readonly HashSet<string>    _visited;
        private readonly List<Counter>      _counters;
        /// <summary>
        /// -1 means no item yet, so the first item catches up every shallower level.
        /// </summary>
        private int _lastIlvl = -1;

        public NumberingGenerator(AbstractNumberingDefinition num)
        {
            _visited      = [];
            _restart      = num.RestartNumberingAfterBreak;
            _counters     = Enumerable.Range(0, 9).Select(_ => new Counter()).ToList();
            _lastIlvl     = -1;
        }

        public bool MoveNext(EffectiveNumberingLevel effLevel, NumberingDefinition num)
        {
            var ilvl = (int)effLevel.Level.InstanceLevel;

            CatchUpIntermediateLevels(ilvl, num);

            if (_visited.Add(num.NumId) && effLevel.ShouldOverrideStart)
            {
                _counters[ilvl].Reset(effLevel.Level.Start);
            }

            _counters[ilvl].MoveNext(effLevel.Level.Start);

            ResetDeeperLevels(ilvl, num);
            _lastIlvl = ilvl;

            return true;
        }

        /// <summary>
        /// Catches up the shallower counters and resets the deeper ones for <paramref name="ilvl"/>
        /// without advancing the counter at <paramref name="ilvl"/> itself.
        /// </summary>
        public void Skip(int ilvl, NumberingDefinition num)
        {
            CatchUpIntermediateLevels(ilvl, num);
            ResetDeeperLevels(ilvl, num);
            _lastIlvl = ilvl;
        }

        private void CatchUpIntermediateLevels(int ilvl, NumberingDefinition num)
        {
            // When jumping from a lower to an equal-or-deeper level, the intermediate
            // counters haven't been advanced by the previous item.
            // If lastIlvl >= ilvl, this is a normal same/less transition — no catch-up needed.
            for (var i = Math.Min(_lastIlvl + 1, ilvl); i < ilvl; i++)
            {
                // Example: after an item at level 0, an item at level 2 runs this for level 1
                // only; after an item at level 3, the start index is min(4, 2) = 2, so nothing
                // runs. A level the definition lacks advances with start 0.
                var intermediateLevel = num.EffectiveNumberingLevel(i)?.Level;
                _counters[i].MoveNext(intermediateLevel?.Start ?? 0);
            }
        }

        private void ResetDeeperLevels(int ilvl, NumberingDefinition num)
        {
            for (var i = ilvl + 1; i < _counters.Count; i++)
            {
                var deeperLevel = num.EffectiveNumberingLevel(i)?.Level;
                // A deeper level is reset only if it is defined and ilvl is below its
                // LevelRestart; with LevelRestart 1, an item at level 0 resets it and an item at
                // level 1 does not.
                if (deeperLevel != null && ilvl < deeperLevel.LevelRestart)
                {
                    _counters[i].Reset(deeperLevel.Start);
                }
            }
        }

        public string Current(EffectiveNumberingLevel effLevel, NumberingDefinition num)
            => FormatValue(effLevel.Level, num);

        /// <summary>
        /// Yields the current counters from level 0 through the item's level, outermost first.
        /// </summary>
        public IEnumerable<int> GetPath(EffectiveNumberingLevel effLevel)
        {
            for (var i = 0; i <= effLevel.Level.InstanceLevel; i++)
            {
                yield return _counters[i].Current;
            }
        }

        public void ResetAfterSectionBreak()
        {
            if (!_restart)
            {
                return;
            }

            foreach (var counter in _counters)
            {
                counter?.Reset();
            }
        }

        /// <summary>
        /// Locates and validates formatting information as per
        /// §17.9.11 ST_LevelText: a '%' followed by a decimal digit
        /// references the numbering level (one-based, 1 - 9)
        /// whose number is used when formatting the string.
        /// </summary>
        public static bool HasValidFormat(EffectiveNumberingLevel level)
        {
            var chars = level.Level.FormatString;

            using var enumerator = chars.GetEnumerator();
            while (enumerator.MoveNext())
            {
                if (enumerator.Current is '%' && enumerator.MoveNext())
                {
                    if (char.IsAsciiDigit(enumerator.Current))
                    {
                        // A digit is at most 9, so only %0 fails; a % followed by a non-digit, or
                        // ending the string, passes, and the character after a % is consumed
                        // either way.
                        var i = enumerator.Current - '0';
                        if (i < 1 || i > 9)
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        private string FormatValue(NumberingLevel lvl, NumberingDefinition num)
        {
            var sb = new StringBuilder();

            using var tpl = lvl.FormatString.GetEnumerator();
            while (tpl.MoveNext())
            {
                if (tpl.Current != '%')
                {
                    sb.Append(tpl.Current);
                    continue;
                }

                // A % that ends the template is written as is.
                if (!tpl.MoveNext())
                {
                    sb.Append('%');
                    break;
                }

                // A % before a non-digit is copied along with that character, so %% comes out as
                // %%.
                if (!char.IsAsciiDigit(tpl.Current))
                {
                    sb.Append('%');
                    sb.Append(tpl.Current);
                    continue;
                }

                var ord = tpl.Current - '0';
                // A %0 in the template trips this assertion; HasValidFormat lets callers check for
                // it beforehand.
                Assert.That(ord is >= 1 and <= 9, "1 <= i <= 9");
                var formatted = FormatCounter(ord, lvl, num);
                sb.Append(formatted);
            }

            return sb.ToString();
        }

        /// <summary>
        /// If the current level's own format is None, every placeholder renders empty, as does any
        /// placeholder for a level deeper than the current one. Otherwise the referenced level's
        /// counter is rendered in that level's format, forced to decimal for legal numbering.
        /// Example: template %1.%2 on a legal level 1, with level 0 in a Roman format at counter 2
        /// and level 1 at counter 3, gives 2.3 rather than II.3.
        /// </summary>
        private string FormatCounter(int idx, NumberingLevel lvl, NumberingDefinition num)
        {
            if (lvl.Format == OrdinalFormat.None)
            {
                return string.Empty;
            }

            idx--;
            if (idx > lvl.InstanceLevel)
            {
                return string.Empty;
            }

            var counter = _counters[idx];

            var referencedLvl = idx != lvl.InstanceLevel
                              ? num.EffectiveNumberingLevel(idx)?.Level
                              : lvl;

            var format = referencedLvl?.Format;
            if (lvl.IsLegal)
            {
                // Legal numbering shows every level as decimal,
                // keeping the leading zero where the level asks for it
                format = format is OrdinalFormat.DecimalZero ? OrdinalFormat.DecimalZero : OrdinalFormat.Decimal;
            }

            // A placeholder for a level the definition lacks renders empty.
            if (format is not { } ordinalFormat)
            {
                return string.Empty;
            }

            return OrdinalFactory.Create(ordinalFormat)
                                 .At(counter.Current) ?? string.Empty;
        }
    }
}
