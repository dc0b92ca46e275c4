/*
 * Hosts a Chromium browser control in a maximized form and sends the page's console and status
 * output to log4net loggers. Console errors and crash messages are also raised as ViewerException
 * through the exception pub/sub. Crash messages additionally set the error on
 * ViewerFailureObserver. Navigation waits for initialization: an Address set before the browser
 * reports it is initialized is stored, then loaded once in OnIsBrowserInitializedChanged. Context
 * menus are emptied, and drag handling goes to DragDropPreventionHandler.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using CefSharp;
using CefSharp.WinForms;
using Lornetec.ExceptionHandling;
using log4net;

namespace Lornetec.CompareTool.ComparisonDisplay
{
    public class BrowserForm : Form
    {
        /// <summary>
        /// Public and static, resolved by the name "ViewerLogger" in the executing assembly; it
        /// receives console messages of every logged level, while Log gets status messages and
        /// console errors.
        /// </summary>
        public static readonly ILog ViewerLog = LogManager.GetLogger(
                    Assembly.GetExecutingAssembly(), "ViewerLogger");
        private static readonly ILog Log = LogManager.GetLogger(typeof(BrowserForm));

        private readonly ChromiumWebBrowser browser;
        /// <summary>
        /// Set only by OnIsBrowserInitializedChanged and never reset; until it is true the Address
        /// setter only stores the value.
        /// </summary>
        private bool browserInitialized;
        private string initialAddress;
        private ViewerFailureObserver viewerHandleError;
        private IContainer components;
        private ToolStripContainer toolStripContainer;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ViewerFailureObserver ViewerFailureObserver
        {
            get => viewerHandleError;
            set => viewerHandleError = value;
        }

        public BrowserForm()
        {
            InitializeComponent();

            Text = "CefSharp";
            WindowState = FormWindowState.Maximized;

            // Address returns initialAddress here, which is still null because no setter can have
            // run during construction.
            browser = new ChromiumWebBrowser(Address)
            {
                Dock = DockStyle.Fill,
                MenuHandler = new BrowserFormCustomMenuHandler(),
                BrowserSettings = new BrowserSettings(false)
                {
                    DefaultEncoding = "utf-8"
                }
            };
            browser.StatusMessage += OnStatusMessage;
            browser.ConsoleMessage += OnConsoleMessage;
            toolStripContainer.ContentPanel.Controls.Add(browser);

            browser.IsBrowserInitializedChanged += OnIsBrowserInitializedChanged;

            browser.DragHandler = new DragDropPreventionHandler();
        }

        private void OnConsoleMessage(object sender, ConsoleMessageEventArgs args)
        {
            string message = FormatConsoleMessage(args);
            // The text is checked before the level, so a message containing this phrase at any
            // severity takes the crash path. The crash paths write to ViewerFailureObserver, which
            // must be assigned before such a message arrives. Error receives the raw args.Message,
            // not the formatted text.
            if (message.Contains("ErrorScreen will be shown"))
            {
                ViewerLog.Error($"Viewer crashed. Dialog will be shown.");
                ViewerLog.Error(message);
                ExceptionsPubSub.Instance.RequestHandling(new ViewerException(message));
                this.ViewerFailureObserver.Error = args.Message;
            }
            else if (args.Level == LogSeverity.Fatal)
            {
                ViewerLog.Error($"Viewer crashed. Dialog will be shown.");
                ViewerLog.Error(message);
                ExceptionsPubSub.Instance.RequestHandling(new ViewerException(message));
                this.ViewerFailureObserver.Error = args.Message;
            }
            else if (args.Level == LogSeverity.Error)
            {
                Log.Error(message);
                ViewerLog.Error(message);
                ExceptionsPubSub.Instance.RequestHandling(new ViewerException(message));
            }
            else if (args.Level == LogSeverity.Warning)
            {
                ViewerLog.Warn(message);
            }
            else if (args.Level == LogSeverity.Verbose)
            {
                ViewerLog.Info(message);
            }
        }

        private static string FormatConsoleMessage(ConsoleMessageEventArgs args)
        {
            return $"[CEF CONSOLE][{args.Source}:{args.Line}] {args.Message}";
        }

        private void OnStatusMessage(object sender, StatusMessageEventArgs args)
        {
            Log.Info("[CEF STATUS] " + args.Value);
        }

        private void OnIsBrowserInitializedChanged(object sender, EventArgs e)
        {
            // Any non-null event args marks the browser as initialized.
            if (e != null)
            {
                this.browserInitialized = true;

                if (initialAddress != null)
                {
                    browser.Load(initialAddress);
                    // Clearing the pending address makes it load only once, and the Address getter
                    // returns null from then on.
                    initialAddress = null;
                }
            }
        }

        public ChromiumWebBrowser Browser => browser;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string Address
        {
            get => initialAddress;
            set
            {
                // Before initialization, each set overwrites the pending value, including with
                // null. Afterwards, null is ignored and other values load immediately without
                // being stored.
                if (!browserInitialized)
                {
                    initialAddress = value;
                }
                else if (value != null)
                {
                    browser.Load(value);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            // The browser is disposed whatever the value of disposing, after the designer
            // components.
            browser.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.toolStripContainer = new ToolStripContainer();
            this.toolStripContainer.SuspendLayout();
            this.SuspendLayout();
            // toolStripContainer.ContentPanel
            this.toolStripContainer.ContentPanel.Size = new Size(730, 465);
            this.toolStripContainer.Dock = DockStyle.Fill;
            this.toolStripContainer.LeftToolStripPanelVisible = false;
            this.toolStripContainer.Location = new Point(0, 0);
            this.toolStripContainer.Name = "toolStripContainer";
            this.toolStripContainer.RightToolStripPanelVisible = false;
            this.toolStripContainer.Size = new Size(730, 490);
            this.toolStripContainer.TabIndex = 0;
            this.toolStripContainer.Text = "toolStripContainer1";
            // BrowserForm
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(730, 490);
            this.Controls.Add(this.toolStripContainer);
            this.Name = "BrowserForm";
            this.Text = "BrowserForm";
            this.toolStripContainer.ResumeLayout(false);
            this.toolStripContainer.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
