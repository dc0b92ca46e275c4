using System.Text;

using Lornetec.Tabs.Avalonia.Menu;

namespace Lornetec.CompareTool.Shell;

/// <summary>
///     Formats a past moment the way the tab menu shows how long ago a tab was opened.
/// </summary>
/// <remarks>
///     The phrasing belongs to the native shell; the tabs layer knows only time units,
///     not how to spell them.
/// </remarks>
public static class ShellRelativeTime
{
    // Keeps the resource keys out of the formatting below.
    private static readonly CompositeFormat Minutes =
        CompositeFormat.Parse(Culture.Shared.TabMenu_Time_Minutes);

    /// <summary>
    /// Each unit has a singular and a plural format, parsed once and reused on every menu open.
    /// </summary>
    private static readonly CompositeFormat MinutesSingular =
        CompositeFormat.Parse(Culture.Shared.TabMenu_Time_Minutes_Singular);

    private static readonly CompositeFormat Hours =
        CompositeFormat.Parse(Culture.Shared.TabMenu_Time_Hours);

    private static readonly CompositeFormat HoursSingular =
        CompositeFormat.Parse(Culture.Shared.TabMenu_Time_Hours_Singular);

    private static readonly CompositeFormat Days =
        CompositeFormat.Parse(Culture.Shared.TabMenu_Time_Days);

    private static readonly CompositeFormat DaysSingular =
        CompositeFormat.Parse(Culture.Shared.TabMenu_Time_Days_Singular);

    /// <summary>
    ///     How long ago <paramref name="then" /> was, as seen from <paramref name="now" />,
    ///     for a tab whose opening is shown beneath its title.
    /// </summary>
    public static string Format(DateTimeOffset now, DateTimeOffset then)
    {
        (RelativeTimeUnit unit, int count) = RelativeTime.Bucket(now, then);
        // Any unit other than minutes, hours or days falls through to "just now", so an unexpected
        // unit still shows text.
        return unit switch
        {
            RelativeTimeUnit.Minutes => FormatCount(count, Minutes, MinutesSingular),
            RelativeTimeUnit.Hours => FormatCount(count, Hours, HoursSingular),
            RelativeTimeUnit.Days => FormatCount(count, Days, DaysSingular),
            _ => Culture.Shared.TabMenu_Time_JustNow,
        };
    }

    /// <summary>
    ///     Singular when <paramref name="count" /> is 1, otherwise the plural form.
    /// </summary>
    private static string FormatCount(int count, CompositeFormat plural, CompositeFormat singular) =>
        string.Format(
            System.Globalization.CultureInfo.CurrentCulture,
            count == 1 ? singular : plural,
            count);
}
