/*
 * Checks the two ways ProcessLock keeps work exclusive, plus the email exporter used when no mail
 * client exists. TryAcquireIn writes a "<name>.lock" file in a given folder. TryAcquire uses a
 * named lock. Each lock is released by disposing it. Every test instance gets its own temp folder,
 * which Dispose removes with everything in it.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Lornetec.Platform.Email;
using Lornetec.Platform.Sync;
using Xunit;

namespace Lornetec.Common.Tests;

public class ProcessLockTests : IDisposable
{
    /// <summary>
    /// A new Guid per instance means lock files from other runs or parallel tests never share this
    /// folder.
    /// </summary>
    private readonly string _directory = Path.Combine(Path.GetTempPath(), "lornetec-locks-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        if (Directory.Exists(_directory))
            Directory.Delete(_directory, true);
    }

    [Fact]
    public void TryAcquireIn_AHeldLockTimesOutToNullUntilReleased()
    {
        var first = ProcessLock.TryAcquireIn(_directory, "compare", TimeSpan.FromSeconds(1));
        Assert.NotNull(first);
        Assert.True(File.Exists(Path.Combine(_directory, "compare.lock")));

        // While "compare" is held, a second attempt waits about 120 ms and then gives back null
        // instead of throwing. A different name such as "sweep" is unaffected and succeeds even
        // with a zero timeout.
        Assert.Null(ProcessLock.TryAcquireIn(_directory, "compare", TimeSpan.FromMilliseconds(120)));
        using (var other = ProcessLock.TryAcquireIn(_directory, "sweep", TimeSpan.Zero))
            Assert.NotNull(other);

        // Once the first holder is disposed, the same name can be taken again at once with a zero
        // timeout.
        first!.Dispose();
        using var again = ProcessLock.TryAcquireIn(_directory, "compare", TimeSpan.Zero);
        Assert.NotNull(again);
    }

    [Fact]
    public void TryAcquire_ExcludesASecondHolderOfTheSameName()
    {
        // A fresh name keeps this lock apart from any other test or leftover holder.
        var name = "lornetec-test-" + Guid.NewGuid().ToString("N");
        using var held = ProcessLock.TryAcquire(name, TimeSpan.FromSeconds(1));
        Assert.NotNull(held);

        // On Windows the named mutex is re-entrant for its owning thread, so ask from another one.
        var second = Task.Run(() => ProcessLock.TryAcquire(name, TimeSpan.FromMilliseconds(100))).Result;
        Assert.Null(second);
    }

    [Fact]
    public async Task NoOpEmailExporter_AlwaysReportsThatEmailIsUnavailable()
    {
        var draft = new EmailDraft([], "Subject", "<p>Body</p>", ["a@example.com"], new System.Collections.Generic.Dictionary<string, string>());

        var summary = await new NoOpEmailExporter().ComposeAsync(draft);

        Assert.False(summary.Success);
        Assert.Equal("Email export is not available on this device.", summary.Error);
        // A failed summary must not equal the shared Composed value.
        Assert.NotEqual(EmailExportSummary.Composed, summary);
    }
}
