using System.Threading;
using Aspose.Words.Layout;
using Aspose.Words.Loading;
using Aspose.Words.Saving;

namespace Lornetec.Aspose.Words
{
    /// <summary>
    /// One class serves loading, saving and layout, so a single token can stop any stage by
    /// throwing OperationCanceledException from inside Aspose.
    /// </summary>
    public sealed class OperationInterruptCallback : IDocumentLoadingCallback, IDocumentSavingCallback, IPageLayoutCallback
    {
        private readonly CancellationToken canceller;

        public OperationInterruptCallback(CancellationToken ct)
        {
            this.canceller = ct;
        }

        public void Notify(DocumentSavingArgs args)
        {
            this.canceller.ThrowIfCancellationRequested();
        }

        public void Notify(DocumentLoadingArgs args)
        {
            this.canceller.ThrowIfCancellationRequested();
        }
        
        public void Notify(PageLayoutCallbackArgs args)
        {
            this.canceller.ThrowIfCancellationRequested();
        }
    }
}
