namespace Lornetec.Bind.Text;

/// <summary>The check results for one run of pages, with the hash of the request that produced them.</summary>
public sealed record VerificationPart(PageRange Pages, IReadOnlyList<CheckResult> Results, string? RequestHash = null)
{
    /// <summary>Pages verified per part.</summary>
    public const int ChunkPages = 20;

    /// <summary>The checks a verification runs, in order.</summary>
    public static IReadOnlyList<string> CheckIds { get; } = ["glyphs", "terms", "improper", "paths", "images", "pixels"];
}
