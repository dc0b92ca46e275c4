/*
 * Exercises ChannelManager against a TestVelopackLocator that has a fixed version and no update
 * source. It also checks the static ChannelHelper rules for version text and channel names.
 * Without a source, the manager reports itself unavailable, returns empty per-channel lists and
 * lets a staged switch fail. The current version still comes from the locator.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Lornetec.Velopack;
using Velopack;
using Velopack.Locators;
using Xunit;

namespace Lornetec.Shell.Tests
{
    public class ChannelManagerTests
    {
        /// <summary>
        /// Every locator uses the same app id and a shared folder under the temp path; only the
        /// version varies.
        /// </summary>
        private static TestVelopackLocator NewLocator(string version = "2.3.4") =>
            new TestVelopackLocator("Lornetec.Test", version, Path.Combine(Path.GetTempPath(), "lornetec-velopack-tests"), null);

        [Fact]
        public async Task Update_check_without_update_source_gives_empty_lists_for_all_channels_but_dev()
        {
            // The test host has no VelopackUpdateBucket app setting, so no update source is set.
            var manager = new ChannelManager(NewLocator());

            Assert.False(manager.IsAvailable);

            var versions = await manager.GetLatestVersionsDictionaryForEachChannelAsync();

            // Both key sets are sorted before comparing, so order does not matter; Dev is not
            // among them.
            Assert.Equal(
                new[] { ReleaseChannel.Lts, ReleaseChannel.Win, ReleaseChannel.Beta, ReleaseChannel.Alpha }.OrderBy(c => c),
                versions.Keys.OrderBy(c => c));
            Assert.All(versions.Values, Assert.Empty);
        }

        [Fact]
        public void Current_version_comes_from_locator()
        {
            var manager = new ChannelManager(NewLocator("2.3.4"));
            Assert.Equal(SemanticVersion.Parse("2.3.4"), manager.CurrentVersion());
        }

        [Fact]
        public async Task Staged_switch_without_update_source_fails()
        {
            var manager = new ChannelManager(NewLocator());
            // Any exception type passes; the test checks only that the switch fails.
            await Assert.ThrowsAnyAsync<Exception>(() => manager.SwitchChannelStaged(ReleaseChannel.Beta));
        }

        [Theory]
        [InlineData("1.2.3-rc.2.5", ReleaseChannel.Beta, "1.2.3.5")]
        [InlineData("1.2.3-rc.2.5", ReleaseChannel.Win, "1.2.3")]
        [InlineData("1.2.3-beta", ReleaseChannel.Alpha, "1.2.3")]
        [InlineData("1.2.3", ReleaseChannel.Lts, "1.2.3")]
        public void FormatVersion_appends_last_numeric_prerelease_label_except_on_live(string version, ReleaseChannel channel, string expected)
        {
            Assert.Equal(expected, ChannelHelper.FormatVersion(SemanticVersion.Parse(version), channel));
        }

        [Theory]
        [InlineData(null, ReleaseChannel.Dev)]
        [InlineData("  ", ReleaseChannel.Dev)]
        [InlineData("BETA", ReleaseChannel.Beta)]
        [InlineData("nightly", ReleaseChannel.Dev)]
        public void ToReleaseChannel_falls_back_to_dev(string name, ReleaseChannel expected)
        {
            // An extension call on a null string is allowed. Null, blank and unknown names fall
            // back to Dev, and matching ignores case.
            Assert.Equal(expected, name.ToReleaseChannel());
        }

        [Theory]
        [InlineData("nightly", ReleaseChannel.Lts)]
        [InlineData("", ReleaseChannel.Lts)]
        [InlineData("alpha", ReleaseChannel.Alpha)]
        public void ParseChannelOrDefault_uses_callers_fallback(string value, ReleaseChannel expected)
        {
            // Unlike ToReleaseChannel, this method falls back to the value the caller passes.
            Assert.Equal(expected, ChannelHelper.ParseChannelOrDefault(value, ReleaseChannel.Lts));
        }

        [Fact]
        public void Friendly_name_of_win_channel_is_live()
        {
            Assert.Equal("Live", ChannelHelper.GetFriendlyName(ReleaseChannel.Win));
            // The Win channel's display name and its wire string differ.
            Assert.Equal("win", ReleaseChannel.Win.ToWireString());
        }
    }
}
