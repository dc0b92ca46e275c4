using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Platform;

namespace Lornetec.Tabs.Avalonia.Menu
{
    /// <summary>Represents one section of a tab list menu.</summary>
    public enum TabMenuSection
    {
        /// <summary>Currently open tabs.</summary>
        Open,

        /// <summary>Recently closed tabs.</summary>
        RecentlyClosed
    }

    /// <summary>Names the unit of a pre-formatted relative-time label.</summary>
    public enum RelativeTimeUnit
    {
        /// <summary>Less than one minute elapsed.</summary>
        JustNow,

        /// <summary>Whole minutes elapsed.</summary>
        Minutes,

        /// <summary>Whole hours elapsed.</summary>
        Hours,

        /// <summary>Whole days elapsed.</summary>
        Days
    }
}
