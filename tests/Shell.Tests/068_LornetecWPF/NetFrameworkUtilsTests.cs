/*
 * Calls the two static rules in Utils directly: initials from a name's first and last words, and a
 * group label for a date relative to the local DateTime.Today, with today optionally split by time
 * of day.
 */
using System;
using Lornetec.Utilities.NetFramework;
using Xunit;

namespace Lornetec.Shell.Tests
{
    /// <summary>
    /// The name and date rules behind 068's InitialsConverter and RelativeTimeGroupConverter; they live in
    /// Lornetec.Utilities.NetFramework.Utils (093), which also builds for net10.0.
    /// </summary>
    public class NetFrameworkUtilsTests
    {
        /// <summary>
        /// Runs of spaces are ignored, middle words such as "van" are skipped, and blank input
        /// gives an empty string.
        /// </summary>
        [Theory]
        [InlineData("jane van doe", "JD")]
        [InlineData("Jane", "J")]
        [InlineData("  ada   lovelace ", "AL")]
        [InlineData("", "")]
        [InlineData("   ", "")]
        public void InitialsFromName_TakesFirstAndLastWord(string name, string expected)
        {
            Assert.Equal(expected, Utils.InitialsFromName(name));
        }

        [Fact]
        public void DateToTimeGroupingString_GroupsByCalendarDay()
        {
            // Offsets are taken from local midnight, so each date falls well inside its calendar
            // day. A later day is Upcoming and two years back is Older.
            var today = DateTime.Today;
            Assert.Equal("Today", Utils.DateToTimeGroupingString(today.AddHours(8), false));
            Assert.Equal("Yesterday", Utils.DateToTimeGroupingString(today.AddDays(-1).AddHours(23), false));
            Assert.Equal("Upcoming", Utils.DateToTimeGroupingString(today.AddDays(2), false));
            Assert.Equal("Older", Utils.DateToTimeGroupingString(today.AddYears(-2), false));
        }

        [Fact]
        public void DateToTimeGroupingString_SplitsTodayByTimeOfDayWhenAsked()
        {
            var today = DateTime.Today;
            // With the flag set, today's sample hours 8, 13 and 20 fall into morning, afternoon
            // and evening.
            Assert.Equal("This morning", Utils.DateToTimeGroupingString(today.AddHours(8), true));
            Assert.Equal("This afternoon", Utils.DateToTimeGroupingString(today.AddHours(13), true));
            Assert.Equal("This evening", Utils.DateToTimeGroupingString(today.AddHours(20), true));
            // Other days keep their day group.
            Assert.Equal("Yesterday", Utils.DateToTimeGroupingString(today.AddDays(-1).AddHours(8), true));
        }
    }
}
