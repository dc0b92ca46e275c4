/*
 * Gates loads of compare inputs by license and throttles them. LoadAsync first checks that the
 * input's file source is licensed, and both public methods then pass their loader-service call as
 * a delegate to RunLocalFileOperationAsync. That helper runs Local and Text inputs directly. Every
 * other source shares one four-slot semaphore per wrapper instance, so at most four such
 * operations run at once.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.CompareTool.Activation;
using Lornetec.Dms;
using Lornetec.Dms.InputFile;
using Lornetec.Dms.Services;

namespace Lornetec.CompareTool.InputFile;

/// <summary>
/// Desktop facade over <see cref="InputFileLoaderService"/> that checks licensing and limits
/// concurrent loads from document management systems.
/// </summary>
public class InputFileLoaderServiceWrapper
{
    /// <summary>
    /// Caps in-flight loader work for throttled sources. Waiting observes the compare
    /// cancellation token and throws OperationCanceledException when it is canceled.
    /// </summary>
    private readonly SemaphoreSlim _loadSemaphore = new(4);

    private readonly InputFileLoaderService _inputFileLoaderService;
    private readonly Func<LicensedFeatures> _licensedFeatures;

    internal InputFileLoaderServiceWrapper(InputFileLoaderService inputFileLoaderService, Func<LicensedFeatures> licensedFeatures)
    {
        _inputFileLoaderService = inputFileLoaderService;
        _licensedFeatures = licensedFeatures;
    }

    public virtual async Task<LocalFile> LoadAsync(IInputFile inputFile, CancellationToken ct)
    {
        // The delegate is invoked on every call, so each load sees the current licensed features,
        // and an unlicensed source fails before any slot is taken.
        if (!_licensedFeatures().IsFileSourceEnabled(inputFile.Source))
        {
            throw new InputFileException(string.Format(
                CultureInfo.CurrentCulture,
                Culture.Messages.Integration_Disabled_ContactAdminOr_Format,
                inputFile.Source.ToFriendlyName(), "{{CONTACT_PLACEHORDER}}"));
        }

        return await RunLocalFileOperationAsync(inputFile, () => _inputFileLoaderService.LoadAsync(inputFile, ct), ct).ConfigureAwait(false);
    }

    public virtual Task<LocalFile> EnsureLoadedFileUpToDateAsync(IInputFile inputFile, LocalFile currentLocalFile, CancellationToken ct)
    {
        // No license check here; the refresh goes straight to the throttled run.
        return RunLocalFileOperationAsync(inputFile, () => _inputFileLoaderService.EnsureLoadedFileUpToDateAsync(inputFile, currentLocalFile, ct), ct);
    }

    private async Task<LocalFile> RunLocalFileOperationAsync(IInputFile inputFile, Func<Task<LocalFile>> load, CancellationToken ct)
    {
        if (!RequiresLoadThrottling(inputFile.Source))
        {
            return await load().ConfigureAwait(false);
        }

        // If the token is canceled while waiting, this throws before the try is entered, so no
        // slot is released that was never taken.
        await _loadSemaphore.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // Catches a cancellation that lands between taking the slot and starting the load; the
            // finally block still returns the slot.
            ct.ThrowIfCancellationRequested();
            return await load().ConfigureAwait(false);
        }
        finally
        {
            _loadSemaphore.Release();
        }
    }

    private static bool RequiresLoadThrottling(FileSource source)
    {
        // Any source not listed here, including enum values added later, is throttled.
        return source switch
        {
            FileSource.Local or FileSource.Text => false,
            _ => true
        };
    }
}
