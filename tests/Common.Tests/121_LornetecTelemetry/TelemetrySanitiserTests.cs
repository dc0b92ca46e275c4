/*
 * TelemetrySanitiser keeps only the properties a spec declares. Value turns each one into a string
 * according to its kind and gives null when it cannot. The tests go through the kinds one at a
 * time, with fixed cases and expected outputs.
 */
using System;
using System.Collections.Generic;
using Lornetec.Telemetry;
using Xunit;

namespace Lornetec.Common.Tests;

public class TelemetrySanitiserTests
{
    /// <summary>
    /// The same secret is used in every call, so digests can be compared with each other.
    /// </summary>
    private static readonly byte[] Secret = new byte[32];

    private static TelemetryEventSpec Spec(params TelemetryProperty[] properties) =>
        new("Job", TelemetrySwitch.Usage, properties);

    [Fact]
    public void Sanitise_KeepsOnlyDeclaredPropertiesAndDropsUnusableValues()
    {
        var spec = Spec(TelemetryProperty.Count("pages"), TelemetryProperty.Flag("ok"));
        var telemetryEvent = TelemetryEvent.Of("Job", ("pages", 3), ("ok", "yes"), ("path", @"C:\secret.docx"));

        var result = TelemetrySanitiser.Sanitise(spec, telemetryEvent, Secret);

        // "ok" is not a bool, so it is dropped; "path" was never declared.
        Assert.Equal(new Dictionary<string, string> { ["pages"] = "3" }, result);
    }

    [Fact]
    public void Choice_UnknownValueBecomesOther()
    {
        var property = TelemetryProperty.Choice("area", "compare", "sweep");

        Assert.Equal("compare", TelemetrySanitiser.Value(property, "compare", Secret));
        Assert.Equal("other", TelemetrySanitiser.Value(property, "Compare", Secret));
        // Choice values are case-sensitive: "Compare" becomes "other", and a value that is not a
        // string gives null.
        Assert.Null(TelemetrySanitiser.Value(property, 5, Secret));
    }

    [Fact]
    public void Count_IsClampedAndOnlyWholeNumbersCount()
    {
        var property = TelemetryProperty.Count("n");

        // Counts are clamped to 0 to 100000, so -4 becomes 0 and 5,000,000 becomes 100000. A
        // fractional double gives null.
        Assert.Equal("0", TelemetrySanitiser.Value(property, -4, Secret));
        Assert.Equal("100000", TelemetrySanitiser.Value(property, 5_000_000L, Secret));
        Assert.Null(TelemetrySanitiser.Value(property, 2.5, Secret));
    }

    [Theory]
    [InlineData(0L, "0")]
    [InlineData(9_999L, "<10k")]
    [InlineData(10_000L, "10k-100k")]
    [InlineData(999_999L, "100k-1m")]
    [InlineData(10_000_000L, ">10m")]
    public void Bucket_LowerBoundsAreInclusive(long bytes, string expected) =>
        Assert.Equal(expected, TelemetrySanitiser.Bucket(bytes));

    [Fact]
    public void Duration_TruncatesAndCapsAtTenMinutes()
    {
        var property = new TelemetryProperty("took", TelemetryKind.Duration);

        // Whole milliseconds only: 1.9 ms gives "1". Two hours is 7,200,000 ms, which is capped at
        // 600000, ten minutes.
        Assert.Equal("1", TelemetrySanitiser.Value(property, TimeSpan.FromMilliseconds(1.9), Secret));
        Assert.Equal("600000", TelemetrySanitiser.Value(property, TimeSpan.FromHours(2), Secret));
    }

    [Theory]
    [InlineData("1.2.3-beta.4", true)]
    [InlineData("1.2.3.4.5", false)]
    [InlineData("v1.2", false)]
    [InlineData("1.0-RC", false)]
    public void Version_OnlyTheDottedPatternPasses(string version, bool passes)
    {
        var result = TelemetrySanitiser.Value(new TelemetryProperty("version", TelemetryKind.Version), version, Secret);

        Assert.Equal(passes ? version : null, result);
    }

    [Fact]
    public void Pseudonym_IsSentAsAFieldScopedDigestOnly()
    {
        var user = Pseudonym.Of("alice@example.com");

        // Each digest is 16 lowercase hex characters. The same pseudonym gives a different digest
        // under "owner" than under "user".
        var asUser = TelemetrySanitiser.Value(new TelemetryProperty("user", TelemetryKind.Pseudonym), user, Secret);
        var asOwner = TelemetrySanitiser.Value(new TelemetryProperty("owner", TelemetryKind.Pseudonym), user, Secret);

        Assert.Matches("^[0-9a-f]{16}$", asUser);
        Assert.NotEqual(asUser, asOwner);
        // A raw string in a pseudonym field gives null. ToString hides the value, and an empty
        // input gives no pseudonym.
        Assert.Null(TelemetrySanitiser.Value(new TelemetryProperty("user", TelemetryKind.Pseudonym), "alice@example.com", Secret));
        Assert.Equal("(pseudonym)", user!.ToString());
        Assert.Null(Pseudonym.Of(""));
    }
}
