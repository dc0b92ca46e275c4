/*
 * Bridges a CancellationToken into Aspose.Words, and one instance can serve as the loading, saving
 * or page-layout callback. Each notification throws OperationCanceledException once the token is
 * cancelled, which propagates out of the library call in progress. When an IWordsProgress is
 * supplied, each notification then passes that stage's progress on. AsposeDocxConverter uses only
 * the token-only constructor.
 */
using System.Threading;
using Aspose.Words.Layout;
using Aspose.Words.Loading;
using Aspose.Words.Saving;

namespace Lornetec.Aspose.Words
{
    public sealed class OperationInterruptCallback : IDocumentLoadingCallback, IDocumentSavingCallback, IPageLayoutCallback
    {
        private readonly CancellationToken canceller;

        /// <summary>Told of each stage's progress after the token is checked; null reports nothing.</summary>
        private readonly IWordsProgress? progress;

        public OperationInterruptCallback(CancellationToken ct)
        {
            this.canceller = ct;
        }

        public OperationInterruptCallback(IWordsProgress? progress, CancellationToken ct) : this(ct)
        {
            this.progress = progress;
        }

        public void Notify(DocumentSavingArgs args)
        {
            this.canceller.ThrowIfCancellationRequested();
            this.progress?.Saving(args.EstimatedProgress);
        }

        public void Notify(DocumentLoadingArgs args)
        {
            this.canceller.ThrowIfCancellationRequested();
            this.progress?.Loading(args.EstimatedProgress);
        }
        
        public void Notify(PageLayoutCallbackArgs args)
        {
            this.canceller.ThrowIfCancellationRequested();
            this.progress?.Layout(args.Event, args.PageIndex);
        }
    }
}
