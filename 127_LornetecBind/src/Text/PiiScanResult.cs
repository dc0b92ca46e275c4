namespace Lornetec.Bind.Text;

/// <summary>
/// The <c>scan/terms/pii</c> cache blob (plan 3.8.4, cache key contract): cleared PII spans for one
/// text object, self-describing — the scan's inputs ride with it.
/// </summary>
public sealed record PiiScanResult(
    string TextHash,
    string ModelSha256,
    string WindowingVersion,
    IReadOnlyList<PiiSpan> Spans
);
