using System;

namespace Lornetec.Utilities.NetStandard.Extensions;

/// <summary>Arithmetic on time spans.</summary>
public static class TimeSpanExtensions
{
    /// <summary>The span scaled by <paramref name="factor"/> (e.g. 20 ms × 1000 = 20 s).</summary>
    public static TimeSpan Mul(this TimeSpan value, double factor)
    {
        return TimeSpan.FromTicks((long)Math.Round(value.Ticks * factor));
    }
}
