/*
 * Adapts a cancellation token to the Slides progress callback, so a save that uses it throws
 * OperationCanceledException once the token is cancelled.
 */
using Aspose.Slides;
using System.Threading;

namespace Lornetec.Aspose.Slides;

public sealed class CancelOnProgress : IProgressCallback
{
    private readonly CancellationToken _ct;

    public CancelOnProgress(CancellationToken ct)
    {
        _ct = ct;
    }

    // Called frequently; throwing here aborts save/export cleanly.
    public void Reporting(double progressValue)
    {
        _ct.ThrowIfCancellationRequested();
    }
}
