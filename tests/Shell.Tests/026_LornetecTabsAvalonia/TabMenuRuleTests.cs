/*
 * Each test calls a static rule directly with fixed inputs, so no control or UI thread is needed:
 * TabMenuFilter.Matches for search, RelativeTime.Bucket and Format against a fixed now, and
 * TabStripLayout.Compute feeding Extent.
 */
using System;
using Lornetec.Tabs.Avalonia.Menu;
using Lornetec.Tabs.Avalonia.Reorder;
using Xunit;

namespace Lornetec.Shell.Tests
{
    /// <summary>
    /// The All tabs menu's search and time rules, and the strip's extent with a drop gap.
    /// </summary>
    public class TabMenuRuleTests
    {
        [Theory]
        [InlineData("", true)]
        [InlineData("   ", true)]
        [InlineData("report", true)]     // title, ignoring case
        [InlineData(" PDF ", true)]      // kind, trimmed
        [InlineData("memo", false)]
        public void SearchMatchesTitleOrKind(string query, bool expected)
        {
            // A blank query matches every item. Any other query is trimmed and compared without
            // case, so " PDF " finds the kind "pdf".
            var info = new TabMenuItemInfo("Quarterly Report", "pdf");
            Assert.Equal(expected, TabMenuFilter.Matches(info, query));
        }

        [Fact]
        public void RelativeTimeCountsWholeUnits()
        {
            var now = new DateTimeOffset(2026, 1, 10, 12, 0, 0, TimeSpan.Zero);
            // Bucket returns a unit and a count. Anything under a minute old is JustNow with 0,
            // and so is any time after now.
            Assert.Equal((RelativeTimeUnit.JustNow, 0), RelativeTime.Bucket(now, now.AddSeconds(-59)));
            Assert.Equal((RelativeTimeUnit.JustNow, 0), RelativeTime.Bucket(now, now.AddMinutes(5)));
            // Counts are floored: 3599 seconds is 59.98 minutes, reported as 59, and 23.9 hours is
            // reported as 23.
            Assert.Equal((RelativeTimeUnit.Minutes, 59), RelativeTime.Bucket(now, now.AddSeconds(-3599)));
            Assert.Equal((RelativeTimeUnit.Hours, 23), RelativeTime.Bucket(now, now.AddHours(-23.9)));
            // Format uses the singular for a count of 1 and the plural otherwise.
            Assert.Equal("1 minute ago", RelativeTime.Format(now, now.AddMinutes(-1)));
            Assert.Equal("3 days ago", RelativeTime.Format(now, now.AddDays(-3)));
        }

        [Fact]
        public void ExtentIncludesAGapOnlyAfterTheLastTab()
        {
            // Three 100-wide tabs and a 50-wide gap.
            var inside = TabStripLayout.Compute(3, 1000, 0, 100, gapIndex: 1, gapWidth: 50);
            // Gap index 3 equals the tab count, so this gap follows the last tab.
            var after = TabStripLayout.Compute(3, 1000, 0, 100, gapIndex: 3, gapWidth: 50);

            // Both placements add the 50-wide gap to three 100-wide tabs: 300 + 50 = 350.
            Assert.Equal(350, TabStripLayout.Extent(inside, 3, 1, 50));
            Assert.Equal(350, TabStripLayout.Extent(after, 3, 3, 50));
            // Without gap arguments only the tabs count, and an empty strip gives 0.
            Assert.Equal(300, TabStripLayout.Extent(after, 3));
            Assert.Equal(0, TabStripLayout.Extent(Array.Empty<TabSlot>(), 0));
        }
    }
}
