/*
 * Makes a long Aspose save cancellable: each progress report first throws
 * OperationCanceledException if the token is cancelled, and only then forwards the value to the
 * optional delegate.
 */
using System;
using System.Threading;
using Aspose.Slides;

namespace Lornetec.Aspose.Slides
{
    public sealed class CancelOnProgress : IProgressCallback
    {
        private readonly CancellationToken _ct;
        private readonly Action<double> _progress;

        public CancelOnProgress(CancellationToken ct)
        {
            _ct = ct;
            
        }

        public CancelOnProgress(Action<double> progress, CancellationToken ct) : this(ct)
        {
            _progress = progress;
        }

        public void Reporting(double progressValue)
        {
            _ct.ThrowIfCancellationRequested();
            _progress?.Invoke(progressValue); // optional: stream progress
        }
    }
}
