/*
 * Checks that the temp file manager deletes a registered file past its expiry during the cleanup
 * that Dispose runs, with only that one file registered.
 */
using System;
using System.IO;
using Lornetec.HttpListener.CompareTool.Services;
using Xunit;

namespace Lornetec.Http.Tests
{
    /// <summary>
    /// The temp file manager's cleanup with fewer files than its trigger count.
    /// </summary>
    public sealed class SmartTempFileManagerTests
    {
        [Fact]
        public void A_file_past_its_age_limit_is_removed_below_the_trigger_count()
        {
            var root = Path.Combine(Path.GetTempPath(), "lornetec-test-" + Guid.NewGuid().ToString("N"));
            var config = SmartTempFileManager.Configuration.ForSmallFiles();
            // With no cleanup interval set, the pass run by Dispose is the one this test observes.
            config.CleanupInterval = null;
            var manager = new SmartTempFileManager(config, root);
            try
            {
                var fileDirectory = Directory.CreateDirectory(Path.Combine(root, "old")).FullName;
                var filePath = Path.Combine(fileDirectory, "old.txt");
                File.WriteAllText(filePath, "old");
                // The file was created eight days ago with an expiry seven days after that, so it
                // expired a day ago.
                var createdAt = DateTime.UtcNow.AddDays(-8);
                manager.RegisterFile("old", new ManagedFileMetadata(filePath, "old.txt", createdAt, createdAt.AddDays(7), 3));

                // Dispose runs a final cleanup pass.
                manager.Dispose();

                Assert.False(File.Exists(filePath));
                Assert.Equal(0, manager.GetStats().TotalFiles);
            }
            finally
            {
                // The finally disposes the manager again and removes the scratch root whether or
                // not the assertions pass.
                manager.Dispose();
                Directory.Delete(root, recursive: true);
            }
        }
    }
}
