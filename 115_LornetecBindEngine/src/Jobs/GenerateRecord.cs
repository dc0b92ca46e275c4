using System;

using Lornetec.Bind.Engine.Matter;
using Lornetec.Bind.Engine.Views;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Jobs;

/// <summary>The durable record of a generated artifact: what it locates, when it was built, and the content set the artifact reflects. The engine stores the set value unread and decides freshness by comparing it with the current set.</summary>
internal sealed record GenerateRecord(string BundleId, string Started, string At, string AppliedSet, GenerateResultDto Result, Views.Numbering.MeasuredFrontMatter? FrontMatter = null);

/// <summary>The read side of the generate record, shared by the detail projection and the job runner. Records are written through; this is the only place that decides which stored record is still relevant.</summary>
internal static class GenerateRecords
{
    /// <summary>Writes the record only when it is not older than the one kept, so a caller whose coordinate read predates a concurrent generate cannot overwrite the fresher outcome.</summary>
    public static void Keep(MatterSession session, GenerateRecord record)
    {
        var existing = Latest(session, record.BundleId);
        // Only a strictly older incoming record is dropped. An equal Started overwrites.
        if (existing is not null && Instant(existing.Started) > Instant(record.Started))
            return;
        // There is one record per bundle, under the same key that Latest reads.
        session.WriteUnrevised("generate:" + record.BundleId, System.Text.Json.JsonSerializer.Serialize(record, BindJson.Options));
    }

    public static GenerateRecord? Latest(MatterSession session, string bundleId)
    {
        var payload = session.Unrevised("generate:" + bundleId);
        return payload is null ? null : System.Text.Json.JsonSerializer.Deserialize<GenerateRecord>(payload, BindJson.Options);
    }

    /// <summary>The record that still describes the artifact: it must have the bundle's audience and match the current content.</summary>
    public static GenerateRecord? Current(GenerateRecord? record, ViewMatter view, ViewBundle bundle) => record is { } found && found.Result.Manifest.Audience!.Id == bundle.AudienceId && Matches(found, view, bundle) ? found : null;

    /// <summary>Tells whether the record was produced from exactly the current content. This is the freshness answer for the generate panel.</summary>
    public static bool Matches(GenerateRecord record, ViewMatter view, ViewBundle bundle) => record.AppliedSet == GenerateJob.AppliedSet(view) && record.Result.Pages == view.NumberingOf(bundle).TotalPages;

    /// <summary>Compares instants, not text. String order could rank the same point in time differently once the stored formats diverge.</summary>
    private static DateTimeOffset Instant(string value) => DateTimeOffset.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
}
