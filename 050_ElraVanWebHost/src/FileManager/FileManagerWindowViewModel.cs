/*
 * Backs one file manager window. It creates a web frame host from the factory and mounts the
 * config on it. It then wires a transport handler whose callbacks log, close, report picked files
 * or show an error prompt. Closing is signalled by raising CloseWindow on the dispatcher, and the
 * window reacts by closing itself.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Lornetec.Dms.BrowserMessaging;
using Lornetec.Dms.BrowserMessaging.Browser;
using Lornetec.Dms.BrowserMessaging.LogEvent;
using Lornetec.Dms.Configuration;
using Lornetec.Dms.InputFile;
using ElraVan.WebHost.Configuration;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.Utilities.NetStandard.Ioc;
using Lornetec.WebFrame;
using log4net;

namespace ElraVan.WebHost.FileManager;

public sealed class FileManagerWindowViewModel : IDisposable
{
    private static readonly ILog   _log = LogManager.GetLogger(typeof(FileManagerWindowViewModel));
    private readonly        FileManagerWindowContext         _context;
    private readonly        IDispatcherWrapper               _dispatcherWrapper;
    private readonly        WebFrameHost                     _webFrameHost;
    private readonly        FileManagerTransportHandler      _fileManagerTransportHandler;
    public                  event  EventHandler?             CloseWindow;


    public FileManagerWindowViewModel(
        IDispatcherWrapper             dispatcherWrapper,
        IFileManagerFileProvider       fileManagerFileProvider,
        IFileManagerConfigProvider     fileManagerConfigProvider,
        FileManagerWindowContext       context,
        Func<WebFrameHost>             webFrameHostFactory)
    {
        _dispatcherWrapper = dispatcherWrapper;
        _context = context;
        // Each view model owns its own host, which Dispose releases.
        _webFrameHost = webFrameHostFactory();

        _webFrameHost.SetMountConfig(_context.FileManagerConfig);

        _fileManagerTransportHandler = new(_webFrameHost.Transport, fileManagerFileProvider);
        _fileManagerTransportHandler.OnLogEvent = (e, l) => _log.Info($"[FILE_MANAGER {l}] {e}");
        _fileManagerTransportHandler.OnClose = this.Close;
        _fileManagerTransportHandler.OnDone = this.OnDone;
        _fileManagerTransportHandler.OnApplicationException = this.OnWebFrameApplicationException;
    }


    /// <summary>
    /// Input mode gives "Select"; any other mode gives "Save".
    /// </summary>
    public string WindowTitle => _context.FileManagerConfig.Mode switch
    {
        EInputFileType.Input  => "Select",
        _ => "Save"
    };


/// <summary>
/// The callback runs before Close, so the caller receives these files before the window's close
/// handler sends its empty sequence.
/// </summary>
private void OnDone(IReadOnlyCollection<IInputFile>? files)
    {
        _context.OnDoneCallback(files);
        this.Close();
    }

    public void Close()
    {
        // The event is raised through the dispatcher because its handler calls the window's Close,
        // which must run on the window's thread.
        _dispatcherWrapper.Run(() => this.CloseWindow?.Invoke(this, EventArgs.Empty));
    }

    private void OnWebFrameApplicationException(string message)
    {
        _log.Warn($"FileManager error screen shown: {message}");

        _dispatcherWrapper.Run(() =>
        {
            // Retry reloads the web frame and keeps the window open; Cancel closes it, and the
            // caller then receives an empty sequence.
            var retry = MessageBox.Show(
                $"The SharePoint picker hit an error and needs to reload.\n\nReload to retry, or Close to dismiss the picker.\n\nDetails: {message}",
                "Lornetec - SharePoint picker",
                MessageBoxButtons.RetryCancel,
                MessageBoxIcon.Warning);

            if (retry == DialogResult.Retry)
            {
                _webFrameHost.Reload();
            }
            else
            {
                // The event is raised directly because this code is already running inside the
                // dispatcher call.
                this.CloseWindow?.Invoke(this, EventArgs.Empty);
            }
        });
    }

    public Form Form => _webFrameHost.Form;

    public void ShowBrowserDevTools()
    {
        _webFrameHost.ShowDevTools();
    }

    public void Reload()
    {
        _webFrameHost.Reload();
    }

    public void Dispose()
    {
        _webFrameHost.Dispose();
    }
}
