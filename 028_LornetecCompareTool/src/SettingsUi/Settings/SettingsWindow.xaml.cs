using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Media;
using Lornetec.CompareTool.SettingsUi.Settings.Helpers;
using Control = System.Windows.Controls.UserControl;
using log4net;

namespace Lornetec.CompareTool.SettingsUi.Settings
{
    /// <summary>
    /// Hosts the settings form inside a ClippingWindowsFormsHost and keeps it
    /// attached, sized and redrawn as the control moves between windows.
    /// </summary>
    public partial class SettingsWindow : Control
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(SettingsWindow));

        private readonly SettingsViewModelFactory viewModelFactory;
        private readonly ReparentRefresher _reparentRefresher;

        private SettingsViewModel viewModel;
        private bool formAttached;

        // Guards the post-layout refresh queued from SourceChanged — prevents
        // re-entrant queueing if multiple source changes fire before the
        // deferred invoke runs.
        private bool refreshAfterReparentPending;


        public SettingsWindow(SettingsViewModelFactory factory)
        {
            viewModelFactory = factory;
            InitializeComponent();
            _reparentRefresher = new ReparentRefresher(winFormsHost, _log);

            IsVisibleChanged += OnIsVisibleChanged;
            SizeChanged += OnSizeChanged;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            PresentationSource.AddSourceChangedHandler(this, OnNewPresentationSource);
        }

        private void OnNewPresentationSource(object sender, SourceChangedEventArgs e)
        {
            // A source that is not an HwndSource, or a missing one, is logged as handle 0.
            var oldHwnd = (e.OldSource as HwndSource)?.Handle ?? IntPtr.Zero;
            var newHwnd = (e.NewSource as HwndSource)?.Handle ?? IntPtr.Zero;
            _log.Debug($"Lifecycle: PresentationSource changed; old=0x{oldHwnd.ToInt64():x} new=0x{newHwnd.ToInt64():x}");

            // Queue a post-layout refresh so the form follows the new host.
            if (e.NewSource != null && viewModel != null)
            {
                _log.Debug("Lifecycle: SourceChanged → triggering RefreshAfterReparent");
                RefreshAfterReparent();
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            var src = PresentationSource.FromVisual(this);
            var window = Window.GetWindow(this);
            _log.Debug($"Lifecycle: Unloaded fired; stillHosted={src != null} window={window?.GetType().Name}");

            // A non-null source means the control was moved rather than removed, so the form and
            // view model are kept for the new window.
            if (src != null)
            {
                _log.Debug("Unloaded: still hosted in a Window — keeping form attached (tear-out path)");
                return;
            }

            ShutdownForm();
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            _log.Debug($"Lifecycle: IsVisibleChanged → {e.NewValue}");

            if (!(bool)e.NewValue)
            {
                // Collapsing the host hides the native child window, which does not follow WPF
                // visibility of the parent on its own.
                winFormsHost.Visibility = Visibility.Collapsed;
                return;
            }

            winFormsHost.Visibility = Visibility.Visible;

            if (viewModel == null)
            {
                viewModel = viewModelFactory.GetOrCreate();
            }

            TryMountForm();
        }

        private void TryMountForm()
        {
            // Mounting happens once per attachment; ShutdownForm clears the flag so a later show
            // can mount again.
            if (formAttached || viewModel == null) return;

            // Form already exists: just re-parent it to the WinFormsHost.
            if (viewModel.Form != null)
            {
                _log.Info("Mount: re-attaching existing Settings form");
                AttachForm();
                return;
            }

            // First mount: claim the pre-warmed host token if one is available,
            // otherwise fall back to creating the form synchronously.
            var token = viewModel.PreWarmedToken;
            // TryClaim is still checked after the quick tests, so only one caller can take the
            // token.
            if (token != null && !token.IsClaimed && !token.IsDisposed && token.TryClaim())
            {
                _log.Info($"Mount: claimed pre-warmed Settings host (ready={token.IsReady})");
                AttachForm();
                return;
            }

            viewModel.Initialize();
            AttachForm();
        }

        private void AttachForm()
        {
            if (viewModel?.Form == null)
            {
                _log.Warn("AttachForm: SettingsViewModel.Form is null");
                return;
            }

            // A form still parented elsewhere is detached before it can become this host's child.
            if (viewModel.Form.Parent != null)
            {
                viewModel.Form.Parent = null;
            }

            viewModel.Form.BackColor = System.Drawing.Color.White;
            winFormsHost.Child = viewModel.Form;

            formAttached = true;
            // Sets form.Width/Height to the host area.
            UpdateFormSize();
            viewModel.ForceRedraw();

            // Queue a deferred refresh so the form re-anchors against the new host.
            RefreshAfterReparent();
        }

        /// <summary>
        /// Deferred-dispatch wrapper so the reparent refresh runs after WPF's
        /// reparent has settled; synchronous calls race it.
        /// </summary>
        private void RefreshAfterReparent()
        {
            // At most one deferred refresh is queued; later calls before it runs are merged into
            // it.
            if (refreshAfterReparentPending) return;
            refreshAfterReparentPending = true;

            Dispatcher.BeginInvoke(new Action(() =>
            {
                refreshAfterReparentPending = false;
                if (viewModel?.Form == null) return;
                _reparentRefresher.Refresh(viewModel, UpdateFormSize, Window.GetWindow(this));
            }), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        // Keep the WinForms child Form sized to the WPF host area.
        private void UpdateFormSize()
        {
            var form = viewModel?.Form;
            if (form == null) return;
            // Before layout the host has zero size; resizing the form to 0 would collapse it.
            if (winFormsHost.ActualWidth <= 0 || winFormsHost.ActualHeight <= 0) return;

            var dpi = VisualTreeHelper.GetDpi(this);
            // WPF sizes are in device-independent units and the form needs pixels, e.g. 800 wide
            // at scale 1.5 gives 1200.
            form.Width = (int)(winFormsHost.ActualWidth * dpi.DpiScaleX);
            form.Height = (int)(winFormsHost.ActualHeight * dpi.DpiScaleY);
            form.PerformLayout();
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateFormSize();
        }

        protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
        {
            base.OnDpiChanged(oldDpi, newDpi);
            UpdateFormSize();
            viewModel?.ForceRedraw();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Diagnostic: log the host window's identity at Loaded.
            var w = Window.GetWindow(this);
            _log.Debug($"Lifecycle: Loaded fired; window={w?.GetType().Name} hash={w?.GetHashCode()}");
        }

        private void ShutdownForm()
        {
            if (viewModel == null) return;

            // Timers are stopped first so no pending reattach puts the form back after the child
            // is cleared.
            _reparentRefresher.CancelPending();
            winFormsHost.Child = null;
            viewModel = null;
            formAttached = false;
        }
    }
}
