/*
 * Hosts a bundled web file manager in an embedded browser frame and connects its messages to the
 * desktop side. The constructor creates the web frame host, gives it the mount configuration from
 * the window context, and wires a transport handler whose callbacks log, report errors, deliver
 * chosen files or close the window. Closing goes through the dispatcher, so CloseWindow is raised
 * on the UI thread. Dispose releases the web frame host.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.CustomControls;
using Lornetec.FileManager;
using Lornetec.WPF;
using System.Globalization;
using System.Windows.Forms;
using Lornetec.CompareTool.CompareSelector;
using Lornetec.CompareTool.WebFrameManagement;
using Lornetec.Culture;
using ElraVan.WebHost;
using Lornetec.ExceptionHandling;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.WebFrame;
using log4net;
using ELogLevel = Lornetec.FileManager.ELogLevel;

namespace Lornetec.CompareTool.FileManager {
    public sealed class FileManagerWindowViewModel : LornetecViewModelBase, IDisposable {
        private static readonly ILog logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        private readonly FileManagerWindowContext fileManagerWindowContext;

        private readonly IDialogService dialogService;
        private readonly IDispatcherWrapper dispatcher;

        private readonly WebFrameHost webFrameHost;
        private readonly FileManagerTransportHandler fileManagerTransportHandler;

        public event EventHandler? CloseWindow;
        private bool showDebugTools;
        public bool ShowDebugTools {
            get => showDebugTools;
            set {
                showDebugTools = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Save mode titles the window Save; every other mode gives Select.
        /// </summary>
        public override string WindowTitle => this.fileManagerWindowContext.FileManagerConfig.Mode == EFileManagerMode.Save ? Lornetec.Culture.Shared.Save : Lornetec.Culture.Shared.Select;

        public FileManagerWindowViewModel(
            GlobalCefSetup globalCefSetup,
            IDialogService dialogService,
            IDispatcherWrapper dispatcherWrapper,
            IWindowConfigurationProvider windowConfigurationProvider,
            IFileManagerFileProvider sharePointFileManagerFileProvider,
            FileManagerWindowContext fileManagerWindowContext,
            WebFrameHostFactory webFrameHostFactory)
            : base(windowConfigurationProvider) {
            this.dialogService = dialogService;
            dispatcher = dispatcherWrapper;
            this.fileManagerWindowContext = fileManagerWindowContext;
            // The feature flag is read once here, so a later change to it does not reach this
            // provider.
            sharePointFileManagerFileProvider.SetHeavyUsageModeEnabled(FeatureConfigurationRegistry.IsSharePointHeavyUsageModeEnabled.Value);

            // The command flips ShowDebugTools each time it runs and can always execute.
            webFrameHost = webFrameHostFactory.Create(EBundledApplicationName.FileManager, new SafeCommand(_ => ShowDebugTools = !ShowDebugTools, _ => true), true);
            webFrameHost.SetMountConfig(this.fileManagerWindowContext.FileManagerConfig);

            fileManagerTransportHandler = new FileManagerTransportHandler(webFrameHost.Transport, sharePointFileManagerFileProvider);
            // Every message is logged at Info with its level in the text; only Error-level
            // messages are also raised as a ValidationException through the shared exception
            // handler.
            fileManagerTransportHandler.OnLogEvent = (message, level) => {
                logger.Info($"[FILE_MANAGER {level}] {message}");
                if (level == ELogLevel.Error) {
                    ExceptionsPubSub.Instance.RequestHandling(new ValidationException(message), FEBundleEnumMappings.ToHost(ElraVan.WebHost.ELogLevel.Error));
                }
            };
            fileManagerTransportHandler.OnClose = () => Close();
            // The files go to the context's callback before the window closes.
            fileManagerTransportHandler.OnDone = files => {
                this.fileManagerWindowContext.OnDoneCallback(files);
                Close();
            };
            // The message is ignored; the user's answer decides between reloading the frame and
            // closing.
            fileManagerTransportHandler.OnApplicationException = msg => {
                if (ShowFailureErrorDialog()) {
                    Reload();
                } else {
                    Close();
                }
            };
            // The starting value comes from the global browser setup; the toggle command changes
            // it afterwards.
            ShowDebugTools = globalCefSetup.ShowCefDebugTools;
        }

        public void Close() {
            // Invoke waits until the handlers finish on the UI thread, whichever thread calls
            // Close.
            dispatcher.Run(() => CloseWindow?.Invoke(this, System.EventArgs.Empty));
        }

        public bool ShowFailureErrorDialog() {
            string text = string.Format(CultureInfo.CurrentCulture, Messages.Error_FileManagerCrash, "{{CONTACT_PLACEHORDER}}");
            // A null answer counts as No, so the crash handler closes the window instead of
            // reloading.
            return dialogService.AskYesNoQuestion(text, null, Shared.Reload, Shared.Close) ?? false;
        }

        public System.Windows.Forms.Form Form => webFrameHost.Form;

        public void ShowBrowserDevTools() {
            webFrameHost.ShowDevTools();
        }

        public void Reload() {
            webFrameHost.Reload();
        }

        public void Dispose() {
            webFrameHost.Dispose();
        }
    }
}
