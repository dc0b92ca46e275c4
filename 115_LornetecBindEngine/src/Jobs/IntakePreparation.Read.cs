/*
 * Decides whether a document was never downloaded, judged by its first version's sha256.
 */
namespace Lornetec.Bind.Engine.Jobs;

using Lornetec.Bind.Engine.Operations;
using System.Text.Json.Nodes;

partial class IntakePreparation {
    /// <summary>
    /// Holds only for version 1 when the first listed version has a sha256 with the "unhashed:"
    /// prefix.
    /// </summary>
    private static bool NeverDownloaded(JsonObject doc, int adoptedVersion) =>
        adoptedVersion == 1
            && MatterJson.Objects(doc, "versions").FirstOrDefault() is { } first
            && MatterJson.Str(first, "sha256") is { } hash
            && IsStandIn(hash);

    internal static bool IsStandIn(string sha256) => sha256.StartsWith("unhashed:", StringComparison.Ordinal);
}
