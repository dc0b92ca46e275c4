/*
 * Opens a document-management-system file picker when asked over the IPC pipe and returns the
 * chosen files as JSON. The request's DMS type string is mapped to a FileSource and checked
 * against the licensed features. A semaphore shared by all instances then lets only one picker
 * through at a time. The matching descriptor type drives SelectFiles, which opens the selector
 * and, except for Worldox, passes the result through the Renvobex OneDrive remap. Selected files
 * are flattened into flat fields, an empty selection is reported as cancelled, and known failures
 * become user-facing Failed messages.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text.Json;
using Lornetec.CompareTool.Activation;
using static Lornetec.CompareTool.BackgroundWorker.Core.IpcMessage;
using Lornetec.CompareTool.BackgroundWorker.FileProcessing;
using Lornetec.CompareTool.InputFile;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.Dms;
using Lornetec.Dms.Renvobex;
using Lornetec.Dms.Quaritra;
using Lornetec.Dms.Imanage.Adapters;
using Lornetec.Dms.InputFile;
using Lornetec.Dms.NetDocuments.Adapters;
using Lornetec.Dms.SharePoint.Adapters;
using Lornetec.Dms.Worldox;
using Lornetec.Utilities.NetFramework.Windows;
using log4net;

namespace Lornetec.CompareTool.BackgroundWorker.Handlers.QueryOperations;

public class PickFromDmsHandler
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(PickFromDmsHandler));
    /// <summary>
    /// Static, so every instance shares it; a count of one means at most one picker is open at a
    /// time, and requests that find it taken are refused rather than queued.
    /// </summary>
    private static readonly SemaphoreSlim PickerLock = new SemaphoreSlim(1, 1);

    private readonly InputFilesSelectorService m_selectorService;
    private readonly IDispatcherWrapper m_dispatcherWrapper;
    private readonly RenvobexOneDriveInputFileRemap m_renvobexOneDriveRemap;
    /// <summary>
    /// Invoked on each request instead of once at construction.
    /// </summary>
    private readonly Func<LicensedFeatures> m_licensedFeatures;

    [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "ConvertToPrimaryConstructor")]
    public PickFromDmsHandler(InputFilesSelectorService selectorService, IDispatcherWrapper dispatcherWrapper, RenvobexOneDriveInputFileRemap renvobexOneDriveRemap, Func<LicensedFeatures> licensedFeatures)
    {
        m_selectorService = selectorService;
        m_dispatcherWrapper = dispatcherWrapper;
        m_renvobexOneDriveRemap = renvobexOneDriveRemap;
        m_licensedFeatures = licensedFeatures;
    }

    public Task<IpcMessageResponse> Handle(PickFromDmsQuery query)
    {
        // Runs the whole picker flow on a thread-pool thread, so the caller gets a task instead of
        // blocking while the user picks files.
        return Task.Run(() => DoHandle(query));
    }

    private IpcMessageResponse DoHandle(PickFromDmsQuery query)
    {
        FileSource? fileSource = DmsUtils.GetFileSourceFromDmsType(query.DmsType);
        // A DMS type that maps to no FileSource skips this check; it then fails in the switch
        // below with ArgumentException, which the general catch reports as "Unable to open ...
        // picker" using the raw type string as the name.
        if (fileSource is { } importSource && !m_licensedFeatures().IsFileSourceEnabled(importSource))
        {
            Log.Warn($"DMS picker request for {query.DmsType} rejected - the integration is not enabled");
            return new IpcMessageResponse.Failed(GetDmsDisplayName(query.DmsType) + " is not enabled.");
        }

        // Wait(0) returns at once; this early return sits outside the try, so the finally Release
        // only runs for a request that actually acquired the lock.
        if (!PickerLock.Wait(0))
        {
            Log.Warn($"DMS picker request for {query.DmsType} rejected - another picker is already open");
            return new IpcMessageResponse.Failed("Another DMS picker is already open. Please close it first.");
        }

        try
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            Log.Info($"Opening DMS picker: DmsType={query.DmsType}, ThreadId={Environment.CurrentManagedThreadId}");

            // Each FileSource chooses the descriptor type that SelectFiles opens the selector
            // with; for example NetDocuments opens it with NetDocsFileDescriptor.
            List<IInputFile> files = (fileSource switch
            {
                FileSource.Imanage => SelectFiles<ImanageFileDescriptor>(),
                FileSource.NetDocuments => SelectFiles<NetDocsFileDescriptor>(),
                FileSource.SharePoint => SelectFiles<SharePointFileDescriptor>(),
                FileSource.Renvobex => SelectFiles<RenvobexFileDescriptor>(),
                FileSource.Quaritra => SelectFiles<QuaritraFileDescriptor>(),
                FileSource.Worldox => SelectFiles<WorldoxFileDescriptor>(),
                _ => throw new ArgumentException($"Unsupported DMS type: {query.DmsType}")
            }).ToList();

            stopwatch.Stop();

            Log.Info($"DMS picker completed: DmsType={query.DmsType}, FilesSelected={files.Count}, DurationMs={stopwatch.ElapsedMilliseconds}");

            // An empty selection counts as a cancellation and still returns a content response,
            // with an empty Files array and WasCancelled true, not a failure.
            if (!files.Any())
            {
                Log.Debug($"User cancelled DMS picker or no files selected: DmsType={query.DmsType}, DurationMs={stopwatch.ElapsedMilliseconds}");
                return new IpcMessageResponse.ContentResponse(JsonSerializer.Serialize(new { Files = Array.Empty<object>(), WasCancelled = true }));
            }

            // FileName and DisplayName carry the same value, Folder is always null because
            // GetParentFolderPath returns null, and LastModified is always null.
            var result = files.Select(file => new
            {
                Path = GetResourcePath(file),
                FileName = GetDisplayName(file),
                Source = GetFileSource(file),
                DisplayName = GetDisplayName(file),
                Folder = GetParentFolderPath(file),
                LastModified = (long?)null
            }).ToArray();

            var finalResult = new
            {
                Files = result,
                WasCancelled = false
            };

            Log.Info($"Returning files from DMS picker: DmsType={query.DmsType}, FileCount={result.Length}, FirstFileName={result.FirstOrDefault()?.FileName}, TotalDurationMs={stopwatch.ElapsedMilliseconds}");

            return new IpcMessageResponse.ContentResponse(JsonSerializer.Serialize(finalResult));
        }
        catch (InputFileException ex)
        {
            Log.Warn($"DMS picker input file error: {ex.Message}", ex);
            return new IpcMessageResponse.Failed($"File selection error: {ex.Message}");
        }
        catch (COMException ex) when (ex.HResult == unchecked((int)0x800706BA))
        {
            // These COM errors are matched by HResult in exception filters, so any other COM error
            // falls through to the general catch below.
            Log.Warn($"{query.DmsType} is not responding: {ex.Message}", ex);
            return new IpcMessageResponse.Failed(GetDmsDisplayName(query.DmsType) + " is not responding. Please ensure it's running and try again.");
        }
        catch (COMException ex) when (ex.HResult == unchecked((int)0x80070005))
        {
            Log.Warn($"Access denied to {query.DmsType}: {ex.Message}", ex);
            var displayName = GetDmsDisplayName(query.DmsType);
            return new IpcMessageResponse.Failed($"Access denied to {displayName}. Please check your permissions.");
        }
        catch (UnauthorizedAccessException ex)
        {
            Log.Warn($"Not authenticated to {query.DmsType}: {ex.Message}", ex);
            var displayName = GetDmsDisplayName(query.DmsType);
            return new IpcMessageResponse.Failed($"Not authenticated to {displayName}. Please log in and try again.");
        }
        catch (TimeoutException ex)
        {
            Log.Warn($"{query.DmsType} picker timed out: {ex.Message}", ex);
            return new IpcMessageResponse.Failed(GetDmsDisplayName(query.DmsType) + " picker timed out. Please try again.");
        }
        catch (Exception ex)
        {
            Log.Error($"Unexpected error opening DMS picker for {query.DmsType}: {ex.Message}", ex);
            var displayName = GetDmsDisplayName(query.DmsType);
            return new IpcMessageResponse.Failed($"Unable to open {displayName} picker. Check logs for details.");
        }
        finally
        {
            // Frees the single picker slot whether the picker returned files, returned nothing or
            // threw.
            PickerLock.Release();
        }
    }

    private List<IInputFile> SelectFiles<T>() where T : IInputFile
    {
        // Worldox selection runs inside the dispatcher wrapper, and its result is returned without
        // the Renvobex OneDrive remap.
        if (typeof(T) == typeof(WorldoxFileDescriptor))
        {
            return m_dispatcherWrapper.Run(() => m_selectorService.OpenFilesSelector<T>().Cast<IInputFile>().ToList());
        }

        // Other descriptor types are opened directly on the current thread-pool thread and then
        // passed through the Renvobex OneDrive remap before being returned.
        var selected = m_selectorService.OpenFilesSelector<T>().Cast<IInputFile>();
        return m_renvobexOneDriveRemap.Remap(selected);
    }

    private static string? GetResourcePath(IInputFile file)
    {
        return file.ResourcePath;
    }

    private static string? GetDisplayName(IInputFile file)
    {
        return file.DisplayFileName.ToString();
    }

    internal static string GetFileSource(IInputFile file)
    {
        // A Worldox descriptor is always reported as Worldox whatever its own Source value is;
        // other files use Source, and the FileSource is converted back to its DMS type string.
        FileSource fileSource = file is WorldoxFileDescriptor ? FileSource.Worldox : file.Source;
        return DmsUtils.GetDmsTypeFromFileSource(fileSource);
    }

    private static string? GetParentFolderPath(IInputFile file)
    {
        return null;
    }

    private static string GetDmsDisplayName(string dmsType)
    {
        var fileSource = DmsUtils.GetFileSourceFromDmsType(dmsType);
        // Falls back to the raw DMS type string when it maps to no FileSource, so the error
        // messages always name something.
        return fileSource?.ToFriendlyName() ?? dmsType;
    }
}
