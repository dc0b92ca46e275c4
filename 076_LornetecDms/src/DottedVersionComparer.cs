using System;
using System.Collections.Generic;

namespace Lornetec.Dms;

/// <summary>
/// Orders dotted version labels segment by segment, numerically where both segments are numbers,
/// so "1.10" sorts after "1.9" and "10" after "9". A label with more segments sorts after one it
/// extends ("1.0" before "1.0.1"); null sorts first.
/// </summary>
public sealed class DottedVersionComparer : IComparer<string>
{
    public int Compare(string? x, string? y)
    {
        if (ReferenceEquals(x, y)) return 0;
        if (x is null) return -1;
        if (y is null) return 1;

        string[] left = x.Trim().Split('.');
        string[] right = y.Trim().Split('.');
        int count = Math.Min(left.Length, right.Length);
        for (int i = 0; i < count; i++)
        {
            int compared = long.TryParse(left[i], out long l) && long.TryParse(right[i], out long r)
                ? l.CompareTo(r)
                : string.Compare(left[i], right[i], StringComparison.OrdinalIgnoreCase);
            if (compared != 0) return compared;
        }

        return left.Length.CompareTo(right.Length);
    }
}
