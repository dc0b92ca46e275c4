/*
 * Wraps an ImanageService so that each request gets an endpoint, connects to it if needed, and
 * then runs. The endpoint comes from the tenant on a file descriptor, or from a picker window when
 * several are configured. Connecting first tries a silent connect under _refreshLock, then an
 * interactive Connect on the dispatcher under _connectionLock. A shared failure counter lets
 * waiting callers skip a silent attempt that another caller has just seen fail. The request
 * helpers come in untyped and generic pairs that follow the same path: pick or resolve the
 * endpoint, EnsureConnectedToEndpoint, then ExecuteWithScopedConnection.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using Lornetec.Culture;
using Lornetec.Dms;
using Lornetec.Dms.Imanage;
using Lornetec.Dms.Imanage.Adapters;
using Lornetec.Dms.Imanage.Config;
using Lornetec.Dms.Imanage.Models;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.Utilities.NetFramework.WindowActivation;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Files;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.CompareTool.Ipc;
using Lornetec.CompareTool.CustomControls;
using Lornetec.CompareTool.Imanage;
using Lornetec.CompareTool.Configuration;

namespace Lornetec.CompareTool.Imanage
{
    public sealed class ImanageServiceWrapper : IImanageService, IDisposable
    {
        private readonly IDispatcherWrapper _dispatcherWrapper;
        private readonly IDialogService _dialog;
        private readonly IImanageEndpointProvider _endpointProvider;
        private readonly IWindowConfigurationProvider _windowConfigurationProvider;
        private readonly ImanageService _service;

        /// <summary>
        /// Serializes the interactive connects, including TestConnection, so only one
        /// dispatcher-run connect is in progress at a time.
        /// </summary>
        private readonly object _connectionLock = new();
        /// <summary>
        /// Guards only the silent-connect stage of TryEnsureConnected, so a slow interactive
        /// connect does not block another caller's silent attempt.
        /// </summary>
        private readonly object _refreshLock = new();
        /// <summary>
        /// Counts failed silent connects. It is read with Interlocked both before and inside
        /// _refreshLock, so a caller can tell whether a silent attempt failed while it was waiting.
        /// </summary>
        private long connectionFailureCounter;

        public ImanageServiceWrapper(ImanageService service, IDispatcherWrapper dispatcherWrapper, IDialogService dialog, IImanageEndpointProvider endpointProvider, IWindowConfigurationProvider windowConfigurationProvider)
        {
            _service = service;
            _dispatcherWrapper = dispatcherWrapper;
            _dialog = dialog;
            _endpointProvider = endpointProvider;
            _windowConfigurationProvider = windowConfigurationProvider;
        }

        public bool Connected => _service.Connected;

        public string? UserIdentity => _service.UserIdentity;

        public ImanageResponse Connect(Uri? uri)
        {
            lock (_connectionLock)
            {
                // The lock is held for the whole dispatcher call, so a second Connect or
                // TestConnection waits until this one returns.
                return _dispatcherWrapper.Run(() => _service.Connect(uri));
            }
        }

        public ImanageResponse TryConnectSilent(Uri? uri = null)
        {
            throw new NotSupportedException($"{nameof(TryConnectSilent)} is not used by CompareTool.");
        }

        public ImanageResponse TestConnection(string serverUrl)
        {
            lock (_connectionLock)
            {
                return _dispatcherWrapper.Run(() => _service.TestConnection(serverUrl));
            }
        }

        public ImanageResponse DownloadFile(ImanageFileDescriptor fileDescriptor, string outputFile)
        {
            // Blocks the caller until the async download finishes, and passes no cancellation.
            return AsyncHelpers.RunSync(() => DownloadFileAsync(fileDescriptor, outputFile, CancellationToken.None));
        }

        public async Task<ImanageResponse> DownloadFileAsync(ImanageFileDescriptor fileDescriptor, string outputFile, CancellationToken cancellationToken)
        {
            // A null descriptor, or a tenant that cannot be mapped to a configured endpoint, gives
            // null and an immediate failure.
            var endpointUrl = ResolveEndpointUrl(fileDescriptor);
            if (endpointUrl == null)
            {
                return ImanageResponse.Failure(Messages.Error_CouldNotConnect);
            }

            if (!_service.IsEndpointConnected(endpointUrl))
            {
                // The synchronous connect runs on a Task.Run task so the awaiting caller is not
                // blocked. A failure has already been shown by EnsureConnectedToEndpoint and is
                // returned unchanged.
                if (await RunOnStaThread(() => EnsureConnectedToEndpoint(endpointUrl)).ConfigureAwait(false) is ImanageFailure connectFailure)
                {
                    return connectFailure;
                }
            }

            // ConfigureAwait(false) lets the download continue off the caller's captured context.
            return await _service.DownloadFileAsync(fileDescriptor, endpointUrl, outputFile, cancellationToken).ConfigureAwait(false);
        }


        public ImanageResponse UploadFile(FilePath path, FileName fileName, string? initialNavigationPath = null)
        {
            // If the picker is dismissed, ExecuteRequestWithOptions returns a Cancel response and
            // the upload is never attempted.
            var uploadResponse = ExecuteRequestWithOptions(endpointUrl =>
                    _service.UploadFile(path, fileName, endpointUrl, initialNavigationPath: initialNavigationPath));

            return uploadResponse;
        }

        public ImanageResponse UploadFileAndMarkAsRelated(FilePath path, FileName fileName)
        {
            return ExecuteRequestWithOptions(endpointUrl =>
            {
                // The warning runs inside the delegate, so it appears only after an endpoint was
                // chosen and connected. The NotShowAgain callback stores the user's choice.
                if (!FeatureConfigurationRegistry.UploadFileAndMarkAsRelatedNotShowDialogAgainSetting.Value)
                {
                    _dialog.Warn(Export.Export_UploadAndMarkRelated_NotShowDialogAgain_Message, NotShowAgain);
                }

                return _service.UploadFileAndMarkAsRelated(path, fileName, endpointUrl);
            });
        }

        public ImanageResponse UploadFileVersion(FilePath filePath)
        {
            return ExecuteRequestWithOptions(endpointUrl => _service.UploadFileVersion(filePath, endpointUrl));
        }

        public ImanageResponse<ImanageSimplifiedDocument> UploadFileVersionSilent(string resourceIdentifier, FilePath path, FileName fileName)
        {
            throw new NotSupportedException($"{nameof(UploadFileVersionSilent)} is not used by CompareTool.");
        }

        public ImanageResponse<(string libraryId, string folderId)> PickFolder()
        {
            throw new NotSupportedException($"{nameof(PickFolder)} is not used by CompareTool.");
        }

        public ImanageResponse<ImanageSimplifiedDocument> UploadFileToFolderSilent(string libraryId, string folderId, FilePath path, FileName fileName)
        {
            throw new NotSupportedException($"{nameof(UploadFileToFolderSilent)} is not used by CompareTool.");
        }

        public ImanageResponse<ImanageFileDescriptor> SelectFile(string endpointUrl)
        {
            // forceConnection true makes the selection dialog run through the dispatcher wrapper.
            return ExecuteForEndpoint(endpointUrl, _service.SelectFile, true);
        }

        public ImanageResponse<IEnumerable<ImanageFileDescriptor>> SelectFiles(string endpointUrl)
        {
            return ExecuteForEndpoint(endpointUrl, _service.SelectFiles, true);
        }

        public ImanageResponse<ImanageFileDescriptor> SelectFile()
        {
            // The explicit type argument selects the generic overload, which binds the method
            // group to the SelectFile overload taking an endpoint URL.
            return ExecuteRequestWithOptions<ImanageFileDescriptor>(_service.SelectFile);
        }

        public ImanageResponse<IEnumerable<ImanageFileDescriptor>> SelectFiles()
        {
            return ExecuteRequestWithOptions<IEnumerable<ImanageFileDescriptor>>(_service.SelectFiles);
        }

        public ImanageResponse<ImanageVersionInfo[]> GetVersionInfo(ImanageFileDescriptor fileDescriptor)
        {
            // forceConnection false runs the version query on the calling thread rather than the
            // dispatcher.
            return ExecuteForDescriptor(
                fileDescriptor,
                endpoint => _service.GetVersionInfo(fileDescriptor, endpoint),
                forceConnection: false);
        }

        public ImanageResponse<IImanageDocumentInfo> GetDocumentInfo(string libId, string docId)
        {
            // This checks the service-wide Connected flag, not a specific endpoint, and connects
            // with a null URI if needed.
            if (!EnsureConnected())
                return ImanageResponse.Failure<IImanageDocumentInfo>(Messages.Error_CouldNotConnect);

            return _service.GetDocumentInfo(libId, docId);
        }

        public async Task<ImanageResponse<IImanageDocumentInfo>> GetDocumentInfoAsync(string libId, string docId, CancellationToken cancellationToken)
        {
            // Skips the thread hop when already connected and only offloads the possibly
            // interactive EnsureConnected.
            if (!Connected)
            {
                var connected = await RunOnStaThread(EnsureConnected).ConfigureAwait(false);
                if (!connected)
                {
                    return ImanageResponse.Failure<IImanageDocumentInfo>(Messages.Error_CouldNotConnect);
                }
            }

            return await _service.GetDocumentInfoAsync(libId, docId, cancellationToken).ConfigureAwait(false);
        }

        public ImanageResponse<int> GetContainerId(string libId, long documentNumber)
        {
            if (!EnsureConnected())
                return ImanageResponse.Failure<int>(Messages.Error_CouldNotConnect);

            return _service.GetContainerId(libId, documentNumber);
        }

        public ImanageResponse<(ImanageFileDescriptor descriptor, IImanageDocumentInfo info)> LookupDocumentById(long docNumber, long? version)
        {
            if (!EnsureConnected())
                return ImanageResponse.Failure<(ImanageFileDescriptor, IImanageDocumentInfo)>(
                           Messages.Error_CouldNotConnect);

            return _service.LookupDocumentById(docNumber, version);
        }

        public bool IsEndpointConnected(string endpointUrl)
        {
            return _service.IsEndpointConnected(endpointUrl);
        }

        public void DisconnectEndpoint(Uri? uri)
        {
            _service.DisconnectEndpoint(uri);
        }

        public void Disconnect()
        {
            _service.Disconnect();
        }

        /// <summary>
        /// Empty; the wrapped ImanageService is not disposed here.
        /// </summary>
        public void Dispose()
        {
        }

        private void NotShowAgain(bool? obj)
        {
            // Only an explicit true stores the setting; false or null (for example a dialog closed
            // without the box) leave it unchanged.
            if (obj == true)
            {
                FeatureConfigurationRegistry.UploadFileAndMarkAsRelatedNotShowDialogAgainSetting.Value = true;
            }
        }

        private bool EnsureConnected()
        {
            if (Connected)
            {
                return true;
            }

            // Reduces the response to a bool, so the failure message is dropped and callers report
            // a generic error.
            return TryEnsureConnected(null, () => Connected).Succeeded;
        }

        private ImanageResponse TryEnsureConnected(Uri? uri, Func<bool> alreadyConnected)
        {
            // The snapshot is taken before waiting on the lock. Example: A and B both read 0; A
            // gets the lock, its silent connect fails and the counter becomes 1; B then reads 1,
            // which is not 0, skips the silent try and goes straight to the interactive stage.
            var counter = Interlocked.Read(ref connectionFailureCounter);
            lock (_refreshLock)
            {
                // Rechecked after acquiring the lock because another thread may have connected
                // while this one waited.
                if (alreadyConnected())
                {
                    return ImanageResponse.Success();
                }

                if (Interlocked.Read(ref connectionFailureCounter) == counter)
                {
                    // Any response that is not an ImanageFailure is returned as is, without the
                    // interactive connect.
                    var silent = _service.TryConnectSilent(uri);
                    if (silent is not ImanageFailure)
                    {
                        return silent;
                    }

                    Interlocked.Increment(ref connectionFailureCounter);
                }
            }

            // The interactive stage starts only after _refreshLock is released, so other callers
            // can still make silent attempts while a connect dialog is open.
            lock (_connectionLock)
            {
                // Rechecked because a caller that held _connectionLock first may already have
                // connected this endpoint.
                if (alreadyConnected())
                {
                    return ImanageResponse.Success();
                }

                return _dispatcherWrapper.Run(() => _service.Connect(uri));
            }
        }

        private string? ResolveEndpointUrl(ImanageFileDescriptor? fileDescriptor)
        {
            if (fileDescriptor == null)
            {
                return null;
            }

            return ImanageTenantHints.ResolveEndpointUrl(_endpointProvider, fileDescriptor.Tenant);
        }

        private string? GetEndpointUrlFromPicker()
        {
            // A null or empty list is reported to the user, and the null return is treated by
            // callers as a cancel.
            var configuredEndpointUrls = _endpointProvider.GetAllServerUrls();
            if (configuredEndpointUrls == null || configuredEndpointUrls.Count == 0)
            {
                _dialog.Error("No iManage endpoints are configured.");
                return null;
            }

            // With a single configured endpoint the picker is skipped entirely.
            if (configuredEndpointUrls.Count == 1)
            {
                return configuredEndpointUrls[0];
            }

            // The view model and window are created and shown inside the dispatcher call, and the
            // modal ShowDialog blocks until the window closes.
            return _dispatcherWrapper.Run(() =>
            {
                var activeServerUrl = _endpointProvider.GetActiveServerUrl();
                var viewModel = new ImanageTenantPickerViewModel(_windowConfigurationProvider);
                viewModel.InitializeFromUrls(configuredEndpointUrls, activeServerUrl);

                var window = new ImanageTenantPickerWindow(viewModel);
                // Places the picker relative to CompareSelectorWindow.
                WindowDialogHelper.SetWindowStartupLocation(window, typeof(CompareSelector.CompareSelectorWindow));

                WindowSurfacing.ShowInFront(window, () => window.ShowDialog());

                // Only DialogResult true with a selected endpoint yields a URL. Closing the window
                // or having no selection gives null, and callers turn that into a cancel.
                return viewModel.DialogResult == true
                    ? viewModel.SelectedEndpoint?.Url
                    : null;
            });
        }

        private static Task<TResponse> RunOnStaThread<TResponse>(Func<TResponse> func)
        {
            // Task.Run queues func on the thread pool and returns its result as a task.
            return Task.Run(func);
        }

        private TResponse ExecuteWithScopedConnection<TResponse>(Func<string, TResponse> execute, string endpointUrl, bool forceConnection)
        {
            // When true, execute runs through the dispatcher wrapper; when false, it runs on the
            // current thread.
            if (forceConnection)
            {
                return _dispatcherWrapper.Run(() => execute(endpointUrl));
            }

            return execute(endpointUrl);
        }

        private ImanageResponse ExecuteRequestWithOptions(Func<string, ImanageResponse> execute)
        {
            var endpointUrl = GetEndpointUrlFromPicker();
            if (endpointUrl == null)
            {
                return ImanageResponse.Cancel();
            }

            return ExecuteForEndpoint(endpointUrl, execute, true);
        }

        private ImanageResponse ExecuteForEndpoint(
            string endpointUrl,
            Func<string, ImanageResponse> execute,
            bool forceConnection)
        {
            // Already connected to this endpoint, so the connect and its dialogs are skipped.
            if (_service.IsEndpointConnected(endpointUrl))
            {
                return ExecuteWithScopedConnection(execute, endpointUrl, forceConnection);
            }

            // EnsureConnectedToEndpoint has already shown the error, so the failure is just passed
            // on.
            if (EnsureConnectedToEndpoint(endpointUrl) is ImanageFailure connectFailure)
            {
                return connectFailure;
            }

            return ExecuteWithScopedConnection(execute, endpointUrl, forceConnection);
        }

        private ImanageResponse EnsureConnectedToEndpoint(string endpointUrl)
        {
            // new Uri throws UriFormatException for a malformed endpoint string. The
            // alreadyConnected check is per endpoint, so a connection to a different endpoint does
            // not count.
            if (TryEnsureConnected(new Uri(endpointUrl), () => _service.IsEndpointConnected(endpointUrl)) is ImanageFailure failure)
            {
                // Falls back to the generic message when the failure carries none.
                var message = failure.ErrorMessage ?? Messages.Error_CouldNotConnect;
                _dialog.Error(message);
                return ImanageResponse.Failure(message);
            }

            // TryEnsureConnected can return a response that is not an ImanageFailure, such as a
            // silent-connect result, while the endpoint is still not connected. This check turns
            // that case into a reported failure.
            if (!_service.IsEndpointConnected(endpointUrl))
            {
                var message = Messages.Error_CouldNotConnect;
                _dialog.Error(message);
                return ImanageResponse.Failure(message);
            }

            return ImanageResponse.Success();
        }

        private ImanageResponse ExecuteForDescriptor(
            ImanageFileDescriptor? fileDescriptor,
            Func<string, ImanageResponse> execute,
            bool forceConnection)
        {
            // A descriptor with no resolvable endpoint fails without showing a dialog, unlike the
            // connect failures in EnsureConnectedToEndpoint.
            var endpointUrl = ResolveEndpointUrl(fileDescriptor);
            if (endpointUrl == null)
            {
                return ImanageResponse.Failure(Messages.Error_CouldNotConnect);
            }

            return ExecuteForEndpoint(endpointUrl, execute, forceConnection);
        }

        private ImanageResponse<TResponse> ExecuteRequestWithOptions<TResponse>(
            Func<string, ImanageResponse<TResponse>> execute)
        {
            var endpointUrl = GetEndpointUrlFromPicker();
            if (endpointUrl == null)
            {
                // A dismissed picker gives a typed Cancel, so callers can tell a user cancel apart
                // from a connection failure.
                return ImanageResponse.Cancel<TResponse>();
            }

            return ExecuteForEndpoint(endpointUrl, execute, true);
        }

        private ImanageResponse<TResponse> ExecuteForEndpoint<TResponse>(
            string endpointUrl,
            Func<string, ImanageResponse<TResponse>> execute,
            bool forceConnection)
        {
            if (_service.IsEndpointConnected(endpointUrl))
            {
                return ExecuteWithScopedConnection(execute, endpointUrl, forceConnection);
            }

            if (EnsureConnectedToEndpoint(endpointUrl) is ImanageFailure failure)
            {
                // Both failure branches of EnsureConnectedToEndpoint build the failure with a
                // message, and the null-forgiving operator relies on that.
                return ImanageResponse.Failure<TResponse>(failure.ErrorMessage!);
            }

            return ExecuteWithScopedConnection(execute, endpointUrl, forceConnection);
        }

        private ImanageResponse<TResponse> ExecuteForDescriptor<TResponse>(
            ImanageFileDescriptor? fileDescriptor,
            Func<string, ImanageResponse<TResponse>> execute,
            bool forceConnection)
        {
            var endpointUrl = ResolveEndpointUrl(fileDescriptor);
            if (endpointUrl == null)
            {
                // Mirrors the untyped ExecuteForDescriptor, with the failure typed to match the
                // expected response.
                return ImanageResponse.Failure<TResponse>(Messages.Error_CouldNotConnect);
            }

            return ExecuteForEndpoint(endpointUrl, execute, forceConnection);
        }

    }
}
