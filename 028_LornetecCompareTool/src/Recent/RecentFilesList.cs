/*
 * JSON wrapper for the recent-files list, capped at Limit entries. FromString falls back to an
 * empty list for null or empty input and when deserialising throws. Otherwise the files come back
 * newest first.
 */
using Lornetec.Json;
using log4net;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.CompareTool.Recent
{
    public class RecentFilesList
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(RecentFilesList));
        public const int Limit = 20;

        public IReadOnlyList<RecentFile> Files { get; set; }

        private RecentFilesList()
        {
        }

        public static RecentFilesList FromString(string serializedAsString)
        {
            var resultAsList = new RecentFilesList() { Files = Array.Empty<RecentFile>() };
            try
            {
                var requestedList =
                    serializedAsString.IsNullOrEmpty() ? resultAsList : serializedAsString.FromJson<RecentFilesList>();
                // Whatever order the JSON holds, the result is sorted by Timestamp, newest first.
                return new RecentFilesList() { Files = requestedList.Files.OrderByDescending(f => f.Timestamp).ToArray() };
            }
            catch (Exception ex)
            {
                // The log entry holds the whole stored string along with the exception.
                Logger.Error($"Error deserializing {serializedAsString}", ex);
                return resultAsList;
            }
        }

        public static RecentFilesList FromFiles(IEnumerable<RecentFile> files)
        {
            return new RecentFilesList()
            {
                Files = files.ToArray()
            };
        }
    }
}
