namespace Lornetec.Bind.Engine.Redaction;

using Lornetec.Bind.Engine.Jobs;
using Lornetec.Bind.Text;

/// <summary>
/// Raised with an <see cref="ErrorKey"/> when a scan could not run. A scan that ran and found nothing returns
/// <c>[]</c> instead.
/// </summary>
public sealed class PiiScanException(string errorKey, string message, Exception? inner = null)
    : Exception(message, inner)
{
    public string ErrorKey { get; } = errorKey;
}

/// <summary>Runs the stand-in model over every page.</summary>
public sealed class StandInPiiScanner : IPiiScanner
{
    /// <summary>
    /// One model instance is shared by every scan.
    /// </summary>
    private static readonly StandInPiiModel Model = new();

    public Task<IReadOnlyList<PiiSpan>> ScanAsync(
        DocumentVersionRef version, IReadOnlyList<PageText> pages, CancellationToken ct,
        PriorityClass priority = PriorityClass.P1)
    {
        // Detection runs synchronously before the task is returned; spans come flattened in page
        // order, and the token reaches each page's Detect call.
        IReadOnlyList<PiiSpan> found = [.. pages.SelectMany(p => Model.Detect(p, ct))];
        return Task.FromResult(found);
    }
}
