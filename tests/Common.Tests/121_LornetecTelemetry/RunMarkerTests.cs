/*
 * Covers state kept on disk between runs. RunMarker tracks a marker file: Begin reports whether
 * the last run left its marker behind, and End removes it. UpdatedFrom compares the current
 * version with a "last-version" file. TelemetryIdentity keeps the install id and the secret in
 * files in the data folder, and creates each one the first time it is asked.
 */
using System;
using System.IO;
using Lornetec.Telemetry;
using Xunit;

namespace Lornetec.Common.Tests;

public class RunMarkerTests : IDisposable
{
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "lornetec-telemetry-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        if (Directory.Exists(_folder))
            Directory.Delete(_folder, true);
    }

    [Fact]
    public void Begin_ReportsARunThatDidNotEndCleanly()
    {
        var marker = new RunMarker(Path.Combine(_folder, "running"));

        // Trace: the first Begin finds no marker and returns false. A new RunMarker then finds
        // that marker and returns true. After End, Begin returns false again.
        Assert.False(marker.Begin());
        // No End: the next start finds the marker.
        Assert.True(new RunMarker(Path.Combine(_folder, "running")).Begin());
        marker.End();
        Assert.False(marker.Begin());
    }

    [Fact]
    public void UpdatedFrom_ReturnsThePreviousVersionOnceAfterAnUpdate()
    {
        Directory.CreateDirectory(_folder);

        // With no "last-version" file the call returns null and saves "2.3". The same version
        // again returns null. "2.4" returns "2.3" once and saves "2.4".
        Assert.Null(RunMarker.UpdatedFrom(_folder, "2.3"));
        Assert.Null(RunMarker.UpdatedFrom(_folder, "2.3"));
        Assert.Equal("2.3", RunMarker.UpdatedFrom(_folder, "2.4"));
        Assert.Equal("2.4", File.ReadAllText(Path.Combine(_folder, "last-version")));
    }

    [Fact]
    public void TelemetryIdentity_KeepsTheInstallIdAndSecretInTheDataFolder()
    {
        // The folder was not created first, so asking for the install id works on a missing
        // folder.
        var installId = TelemetryIdentity.InstallId(_folder);
        var secret = TelemetryIdentity.Secret(_folder);

        Assert.Equal(installId, TelemetryIdentity.InstallId(_folder));
        Assert.Equal(secret, TelemetryIdentity.Secret(_folder));
        // The secret is 32 long, and each session id is 12.
        Assert.Equal(32, secret.Length);
        Assert.Equal(12, TelemetryIdentity.NewSession().Length);

        // A blank file counts as missing and is replaced.
        File.WriteAllText(Path.Combine(_folder, "install-id"), "  ");
        var replaced = TelemetryIdentity.InstallId(_folder);
        Assert.NotEqual(installId, replaced);
        // The replacement id is new and has the same length as a generated one.
        Assert.Equal(32, replaced.Length);
    }
}
