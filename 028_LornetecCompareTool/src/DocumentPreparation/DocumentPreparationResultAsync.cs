/*
 * Pairs a prepared input file with an observable of progress updates and an optional lease object
 * that Dispose releases. The blocking and async getters both take the final update's
 * PreparationResult. They then return it as a validated file or throw an exception that matches
 * the error type.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.CompareRunner;
using Lornetec.Dms.InputFile;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.CompareTool.DocumentPreparation;

public sealed record DocumentPreparationResultAsync
(
    IInputFile InputFile,
    IObservable<PreparationProgressUpdate> StateUpdate,
    IDisposable? Leases = null
) : IDisposable
{
    /// <inheritdoc />
    public void Dispose()
    {
        Leases?.Dispose();
    }

    /// <summary>
    /// Observable can end abruptly without any notification if application is shutting down.
    /// </summary>
    /// <returns></returns>
    public IPreparationResult Wait()
    {
        // Blocks until the observable completes and uses its last update. An update without a
        // result fails the assertion.
        return StateUpdate.Wait().PreparationResult.AssertNotNull();
    }

    public ICompareFile GetResultFile()
    {
        var result = Wait();
        return GetCompareFile(result);
    }

    public async Task<ICompareFile> GetResultFileAsync(CancellationToken cancellationToken)
    {
        // ToTask also resolves with the last update, so both getters see the same final result.
        // The token cancels only the await.
        var progressUpdate = await StateUpdate.ToTask(cancellationToken).ConfigureAwait(false);
        return GetCompareFile(progressUpdate.PreparationResult.AssertNotNull());
    }

    private ValidatedFileWithMetadata GetCompareFile(IPreparationResult result)
    {
        // Only a validated file is returned. Each listed error becomes its own exception, and any
        // other result becomes a generic PreparationException.
        return result switch
               {
                   ValidatedFileWithMetadata file => file,
                   InvalidPasswordError => throw new PreparationPasswordIncorrectException(InputFile),
                   MipPreparationError mcrex => throw new PreparationMipException(InputFile, mcrex),
                   PreparationCancelledError => throw new OperationCanceledException(),
                   PreparationError { Exception: var exception, Message: var message } => throw new PreparationException(message, exception),
                   var other => throw new PreparationException($"Error getting result file: Processing finished with {other}", null)
               };
    }
}
