namespace Lornetec.Tabs.Avalonia.Menu;

/// <summary>
/// How long ago a moment was, in the whole units the menu shows: under a minute is just now,
/// then minutes, hours and days. <see cref="Format"/> spells it in English; hosts that localize
/// use <see cref="Bucket"/> and their own phrasing.
/// </summary>
public static class RelativeTime
{
    /// <summary>
    /// The unit and whole count for the time from <paramref name="then"/> to <paramref name="now"/>;
    /// a moment in the future counts as just now.
    /// </summary>
    public static (RelativeTimeUnit Unit, int Count) Bucket(DateTimeOffset now, DateTimeOffset then)
    {
        var elapsed = now - then;
        if (elapsed < TimeSpan.FromMinutes(1))
        {
            return (RelativeTimeUnit.JustNow, 0);
        }

        if (elapsed < TimeSpan.FromHours(1))
        {
            return (RelativeTimeUnit.Minutes, (int)elapsed.TotalMinutes);
        }

        if (elapsed < TimeSpan.FromDays(1))
        {
            return (RelativeTimeUnit.Hours, (int)elapsed.TotalHours);
        }

        return (RelativeTimeUnit.Days, (int)elapsed.TotalDays);
    }

    public static string Format(DateTimeOffset now, DateTimeOffset then)
    {
        var (unit, count) = Bucket(now, then);
        return unit switch
        {
            RelativeTimeUnit.Minutes => Count(count, "minute"),
            RelativeTimeUnit.Hours => Count(count, "hour"),
            RelativeTimeUnit.Days => Count(count, "day"),
            _ => "Just now",
        };
    }

    private static string Count(int count, string unit) =>
        count == 1 ? $"1 {unit} ago" : $"{count} {unit}s ago";
}
