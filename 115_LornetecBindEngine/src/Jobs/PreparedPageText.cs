using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.Bind.Text;

namespace Lornetec.Bind.Engine.Jobs;

// A PageTextSource whose content is the result of a locally running SourcePreparation. The GenerateOptions it began a
// comparison on carry its preparation (a null preparation means nothing was prepared, which reads as failed). Once the
// task finishes, the documents in the preparation are served from it. Change notifications are relayed whenever the
// preparation adds a document.
public sealed class PreparedPageText : IPageTextSource
{
    private readonly Task<GenerateOptions> generate;
    private Action changed;

    public PreparedPageText(Task<GenerateOptions> generate)
    {
        this.generate = generate;
        // Subscribes only after a successful task with a preparation, so a failed comparison never
        // raises Changed.
        generate.ContinueWith(
            x => { if (x.IsCompletedSuccessfully && x.Result.Preparation is { } preparation) preparation.Added += InvokeChanged; },
            CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
    }

    public event Action Changed
    {
        // Delegates are immutable, so each add builds a new combined delegate and swaps it in only
        // if no other thread changed the field meanwhile; otherwise it retries with the newer
        // value.
        add { Action a = changed, b; do { b = a; a = Interlocked.CompareExchange(ref changed, b + value, b); } while (a != b); }
        remove { Action a = changed, b; do { b = a; a = Interlocked.CompareExchange(ref changed, b - value, b); } while (a != b); }
    }

    public async ValueTask<TextAvailability> Availability(DocumentVersionRef doc, string sha256, CancellationToken ct)
    {
        SourcePreparation preparation = sha256 == null ? null : await Preparation(ct).ConfigureAwait(false);
        if (preparation == null) return new TextAvailability.Failed("failed");
        // A preparation that lacks this hash, or has no text for it yet, reads as still preparing
        // rather than failed.
        return preparation.Find(sha256)?.Text != null ? (TextAvailability)new TextAvailability.Ready() : new TextAvailability.Preparing();
    }

    public DocumentText Ready(DocumentVersionRef doc, string sha256)
    {
        // Never waits: returns null until the task has completed successfully.
        if (sha256 is { } &&
            generate is { IsCompletedSuccessfully: true } task && task.Result is { Preparation: { } preparation })
            return preparation.Find(sha256)?.Text;
        return null;
    }

    public async IAsyncEnumerable<PageText> Pages(DocumentVersionRef doc, string sha256,
        [EnumeratorCancellation] CancellationToken ct)
    {
        SourcePreparation preparation = sha256 == null ? null : await Preparation(ct).ConfigureAwait(false);
        DocumentText text = preparation?.Find(sha256)?.Text;
        // Yields nothing when the text is failed or not yet prepared.
        foreach (PageText page in text?.Pages ?? Array.Empty<PageText>()) {
            yield return page;
        }
    }

    // Awaits the comparison's preparation, or yields null when the options carry none or the task faulted or was
    // canceled. Cancellation of the caller's own token propagates.
    private async Task<SourcePreparation> Preparation(CancellationToken ct)
    {
        try {
            return (await generate.WaitAsync(ct).ConfigureAwait(false)).Preparation;
        } catch (Exception e) when (!(e is OperationCanceledException) || !ct.IsCancellationRequested) {
            return null;
        }
    }

    private void InvokeChanged() => changed?.Invoke();
}
