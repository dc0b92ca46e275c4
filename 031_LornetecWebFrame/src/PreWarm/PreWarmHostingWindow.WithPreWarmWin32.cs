using System.Drawing;
using System.Windows.Forms;
using log4net;

namespace Lornetec.WebFrame.PreWarm
{
    /// <summary>
    /// The off-screen top-level window that owns a background-created
    /// <see cref="ApplicationBrowserForm"/> until a session adopts it.
    ///
    /// We pre-create a full <see cref="ApplicationBrowserForm"/> and show the SAME form later.
    /// The form's browser child window is only instantiated when the form is added to a
    /// PARENTED container. A real parented host provides that, while staying off-screen.
    /// </summary>
    internal sealed class PreWarmHostingWindow : Form
    {
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);

        public PreWarmHostingWindow()
        {
            // Frameless, taskbar-hidden, never shown to the user.
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            ShowIcon = false;
            StartPosition = FormStartPosition.Manual;
            // Far off any monitor so showing the window for handle creation does not appear on
            // screen.
            Location = new Point(-32000, -32000);
            Size = new Size(1024, 768);
            TopMost = false;
            // White — if the host paints for any reason during pre-warm, the adopted frame
            // doesn't flash a different colour.
            BackColor = Color.White;
            Opacity = 1d;

            // Handles are created on Show() in Adopt.
        }

        /// <summary>
        /// WS_EX_TOOLWINDOW + WS_EX_NOACTIVATE.
        /// <list type="bullet">
        /// <item>TOOLWINDOW keeps the host off the taskbar and excluded from Alt+Tab / Win+Tab.</item>
        /// <item>NOACTIVATE keeps keyboard focus on whatever the user currently has.</item>
        /// </list>
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                var cp = base.CreateParams;
                cp.ExStyle |= PreWarmWin32.WS_EX_TOOLWINDOW | PreWarmWin32.WS_EX_NOACTIVATE;
                return cp;
            }
        }

        /// <summary>
        /// Park <paramref name="appForm"/> inside this host, docked to fill it, and create
        /// the form's and its browser's handles.
        /// </summary>
        public void Adopt(ApplicationBrowserForm appForm)
        {
            // Re-parent the form into us, filling the host.
            appForm.Dock = DockStyle.Fill;
            // The form must be a child of a parented container before showing, or its browser
            // child window is not created.
            Controls.Add(appForm);
            // Now that the form is parented, show it (off-screen) so its
            // browser child gets created. WS_EX_NOACTIVATE and ShowWithoutActivation
            // keep this from stealing focus.
            Show();
            // Reading Handle forces window creation even if Show left it pending.
            _ = Handle; // force a handle if needed
            appForm.CreateControl();
            _ = appForm.Handle;
            // Also create the browser's HWND explicitly.
            if (appForm.Browser != null)
            {
                appForm.Browser.CreateControl();
                var bh = appForm.Browser.Handle;
                Logger.Info($"[PreWarm] Adopted; window=0x{Handle.ToInt64():x} " +
                              $"form=0x{appForm.Handle.ToInt64():x} " +
                              $"browser=0x{bh.ToInt64():x}");
            }
            else
            {
                Logger.Warn("[PreWarm] Adopted but ApplicationBrowserForm.Browser is null");
            }
        }

        /// <summary>
        /// Paired with WS_EX_NOACTIVATE so Show in Adopt does not take activation from the user's
        /// window.
        /// </summary>
        protected override bool ShowWithoutActivation => true;

        /// <summary>
        /// Remove <paramref name="appForm"/> from this host, clear its parent and hide the host.
        /// </summary>
        public void Release(ApplicationBrowserForm appForm)
        {
            // Removal only when this host is the parent, so releasing an unadopted form does not
            // disturb another container.
            if (appForm.Parent == this) Controls.Remove(appForm);
            appForm.Parent = null;
            Hide();
        }
    }
}
