/*
 * Drives one file manager window. It mounts the window's config on its own web frame host, and a
 * transport handler turns messages from the hosted page into log lines, close requests, the done
 * callback carrying the chosen files, and an error dialog. Closing is requested by raising
 * CloseWindow through the dispatcher wrapper, and the window answers by closing itself.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Lornetec.Dms.InputFile;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.WebFrame;
using Lornetec.WebFrame.Abstractions;
using log4net;

namespace Lornetec.FileManager;

public sealed class FileManagerWindowViewModel : IDisposable
{
    private static readonly ILog _logger = LogManager.GetLogger(typeof(FileManagerWindowViewModel));
    private readonly FileManagerWindowContext _windowContext;
    private readonly IDispatcherWrapper _dispatcherWrapper;
    private readonly WebFrameHost _webFrameHost;
    private readonly FileManagerTransportHandler _fileManagerTransportHandler;
    /// <summary>
    /// Any mode other than Select shows "Save".
    /// </summary>
    public string WindowTitle => _windowContext.FileManagerConfig.Mode == EFileManagerMode.Select ? "Select" : "Save";

    public event EventHandler? CloseWindow;

    public FileManagerWindowViewModel(
        IDispatcherWrapper dispatcherWrapper,
        IFileManagerFileProvider fileManagerFileProvider,
        IFileManagerConfigProvider fileManagerConfigProvider,
        FileManagerWindowContext context,
        Func<WebFrameHost> webFrameHostFactory)
    {
        _dispatcherWrapper = dispatcherWrapper;
        _windowContext = context;
        // The factory gives each view model its own host, which Dispose releases.
        _webFrameHost = webFrameHostFactory();
        _webFrameHost.SetMountConfig(_windowContext.FileManagerConfig);

        _fileManagerTransportHandler = new FileManagerTransportHandler(_webFrameHost.Transport, fileManagerFileProvider)
        {
            OnLogEvent = (message, logLevel) => _logger.Info($"[FILE_MANAGER {logLevel}] {message}"),
            OnClose = Close,
            OnDone = OnFileManagerDone,
            OnApplicationException = OnApplicationException
        };
    }

    private void OnFileManagerDone(IReadOnlyCollection<IInputFile> files)
    {
        // The files are handed on before Close, so the launcher's task gets them rather than the
        // empty list the window's Closed handler reports afterwards.
        _windowContext.OnDoneCallback(files);
        Close();
    }

    private void OnApplicationException(string exceptionMessage)
    {
        _logger.Warn($"FileManager error screen shown: {exceptionMessage}");
        _dispatcherWrapper.Run(() =>
        {
            var result = MessageBox.Show(
                "The SharePoint picker hit an error and needs to reload.\n\nReload to retry, or Close to dismiss the picker.\n\nDetails: " + exceptionMessage,
                "Lornetec - SharePoint picker",
                MessageBoxButtons.RetryCancel,
                MessageBoxIcon.Warning);

            // Retry reloads the frame and keeps the window open. Cancel, including dismissing the
            // dialog, raises CloseWindow directly, since this code already runs inside the
            // dispatcher wrapper.
            if (result == DialogResult.Retry)
            {
                _webFrameHost.Reload();
                return;
            }

            CloseWindow?.Invoke(this, EventArgs.Empty);
        });
    }

    public void Close()
    {
        // If nothing is subscribed, the request does nothing.
        _dispatcherWrapper.Run(() => CloseWindow?.Invoke(this, EventArgs.Empty));
    }

    public Form Form => _webFrameHost.Form;
    public IWebFrameHost Host => _webFrameHost;

    public void ShowBrowserDevTools() => _webFrameHost.ShowDevTools();

    public void Reload() => _webFrameHost.Reload();

    /// <summary>
    /// FileManagerWindow calls this before it disposes the host that embeds this Form.
    /// </summary>
    public void Dispose() => _webFrameHost.Dispose();
}
