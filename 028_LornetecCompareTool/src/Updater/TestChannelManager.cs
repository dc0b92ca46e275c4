/*
 * Implements IChannelManager with fixed data and timed waits and no update source. It reports
 * channel Dev and version 1.2.3, and lists 1.0.0, 1.1.0 and 1.2.0 for every channel except Msi.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lornetec.Velopack;
using Velopack;

namespace Lornetec.CompareTool.Updater
{
    public class TestChannelManager : IChannelManager
    {
        public async Task<IDictionary<ReleaseChannel, List<SemanticVersion>>> GetLatestVersionsDictionaryForEachChannelAsync()
        {
            // Waits 3 seconds before building the result.
            await Task.Delay(3000);
            var result = new Dictionary<ReleaseChannel, List<SemanticVersion>>();
            foreach (var channel in Enum.GetValues<ReleaseChannel>().Where(c => c != ReleaseChannel.Msi))
            {
                result[channel] = new List<SemanticVersion>
                {
                    SemanticVersion.Parse("1.0.0"),
                    SemanticVersion.Parse("1.1.0"),
                    SemanticVersion.Parse("1.2.0")
                };
            }
            return result;
        }

        public async Task SwitchChannel(ReleaseChannel channel)
        {
            // Only waits 2 seconds; no channel changes.
            await Task.Delay(2000);
        }

        public async Task SwitchChannelStaged(ReleaseChannel channel, Action<int> progress = null)
        {
            // Reports 0, 10, …, 100, which is eleven calls, with a 200 ms wait after each, about
            // 2.2 s in all.
            for (int percent = 0; percent <= 100; percent += 10)
            {
                progress?.Invoke(percent);
                await Task.Delay(200);
            }
        }

        public bool IsAvailable => true;

        public ReleaseChannel? GetCurrentChannel()
        {
            return ReleaseChannel.Dev;
        }

        public SemanticVersion CurrentVersion()
        {
            return SemanticVersion.Parse("1.2.3");
        }
    }
}
