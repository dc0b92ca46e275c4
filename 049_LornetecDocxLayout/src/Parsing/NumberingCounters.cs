/*
 * Holds list-numbering state: two independent NumberingCounters sets, and CounterState, which
 * tracks one list's counters across nine levels. Advance and AdvanceTo return a full nine-value
 * snapshot in which unstarted levels report their start value.
 */
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Parsing;

internal sealed class DualCounters
{
    public NumberingCounters Current { get; } = new();

    public NumberingCounters Original { get; } = new();
}

internal sealed class NumberingCounters
{
    public Dictionary<int, CounterState> ByAbstract { get; } = [];

    public HashSet<(int NumId, int Level)> StartedNumLevels { get; } = [];

    public Dictionary<string, CounterState> ListNumCounters { get; } = [];

    public Dictionary<string, NumberingLevel[]> ListLevels { get; } = [];

    public string? CurrentListKey { get; set; }

    public Dictionary<string, int> ListLastLevel { get; } = [];
}

internal sealed class CounterState
{
    /// <summary>
    /// There is one slot per level from 0 to 8; null means the level has not started, so its next
    /// Advance uses the start value instead of incrementing.
    /// </summary>
    private readonly int?[] _counters = new int?[9];

    public void RestartLevel(int level)
    {
        for (var i = Math.Clamp(level, 0, 8); i < this._counters.Length; i++)
        {
            this._counters[i] = null;
        }
    }

    public int[] Advance(int level, IReadOnlyList<NumberingLevel?> levels)
    {
        var l = Math.Clamp(level, 0, 8);
        for (var i = 0; i < l; i++)
        {
            this._counters[i] ??= StartValue(i, levels);
        }

        // With start values of 1 and no restart settings, a first Advance(1) sets levels 0 and 1
        // to 1. A second Advance(1) gives [1,2,1,…]. Advance(0) then sets level 0 to 2 and clears
        // level 1, giving [2,1,…].
        this._counters[l] = this._counters[l] is null ? StartValue(l, levels) : this._counters[l]!.Value + 1;

        for (var i = l + 1; i < this._counters.Length; i++)
        {
            if (RestartsAfter(i, l, levels))
            {
                this._counters[i] = null;
            }
        }

        var snapshot = new int[9];
        for (var i = 0; i < snapshot.Length; i++)
        {
            snapshot[i] = this._counters[i] ?? StartValue(i, levels);
        }

        return snapshot;
    }

    private static bool RestartsAfter(int level, int advancedLevel, IReadOnlyList<NumberingLevel?> levels)
    {
        // A level with no RestartAfterLevel restarts on any shallower advance, and a value of zero
        // or less never restarts. With RestartAfterLevel 1, advancing level 0 (0+1 <= 1) resets
        // the level, but advancing level 1 does not.
        var restartAfterLevel = level < levels.Count ? levels[level]?.RestartAfterLevel : null;
        return restartAfterLevel switch
        {
            null => true,
            <= 0 => false,
            _ => advancedLevel + 1 <= restartAfterLevel,
        };
    }

    public int[] AdvanceTo(int level, IReadOnlyList<NumberingLevel?> levels, int startValue)
    {
        var l = Math.Clamp(level, 0, 8);
        for (var i = 0; i < l; i++)
        {
            this._counters[i] ??= StartValue(i, levels);
        }

        // Unlike Advance, this clears every deeper level regardless of restart settings.
        this._counters[l] = startValue;
        for (var i = l + 1; i < this._counters.Length; i++)
        {
            this._counters[i] = null;
        }

        var snapshot = new int[9];
        for (var i = 0; i < snapshot.Length; i++)
        {
            snapshot[i] = this._counters[i] ?? StartValue(i, levels);
        }

        return snapshot;
    }

    private static int StartValue(int level, IReadOnlyList<NumberingLevel?> levels)
    {
        return level < levels.Count ? levels[level]?.Start ?? 1 : 1;
    }
}
