using System.Drawing;
using System.Windows.Forms;
using log4net;

namespace Lornetec.WebFrame.PreWarm
{
    /// <summary>
    /// Offscreen, non-activating tool window that hosts a pre-warmed
    /// <see cref="Lornetec.WebFrame.ApplicationBrowserForm"/> + CEF chain until the
    /// claim path grabs it via <see cref="Lornetec.WebFrame.PreWarm.PreWarmedHostToken.TryClaim"/>.
    ///
    /// Positioned far offscreen so even a freak visibility event leaves nothing on the
    /// user's screen; ShowInTaskbar = false so no taskbar entry; TopMost = false so the
    /// eventual claim doesn't fight the launching form's z-order.
    /// </summary>
    internal sealed class PreWarmHostingWindow : Form
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Fixed 1024x768 size gives the browser a nonzero layout area while offscreen.
        /// </summary>
        public PreWarmHostingWindow()
        {
            this.FormBorderStyle = FormBorderStyle.None;
            this.ShowInTaskbar = false;
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.Manual;
            // -32000,-32000 places the window far outside any normal monitor layout.
            this.Location = new Point(-32000, -32000);
            this.Size = new Size(1024, 768);
            this.TopMost = false;
            this.BackColor = Color.White;
            this.Opacity = 1d;
        }

        // WS_EX_TOOLWINDOW | WS_EX_NOACTIVATE — critical so the hosting window cannot
        // accidentally steal focus or show a taskbar entry between Begin and Claim.
        protected override CreateParams CreateParams
        {
            get
            {
                var cp = base.CreateParams;
                // 0x00000080 is WS_EX_TOOLWINDOW and 0x08000000 is WS_EX_NOACTIVATE, matching the
                // comment above.
                cp.ExStyle |= 0x00000080 | 0x08000000;
                return cp;
            }
        }

        /// <summary>
        /// Parents the pre-hosted <see cref="Lornetec.WebFrame.ApplicationBrowserForm"/>
        /// inside this window. The form and its embedded CEF chain stay offscreen, and
        /// routing + content load continue there until claim re-parents them.
        /// </summary>
        public void Adopt(Lornetec.WebFrame.ApplicationBrowserForm hostedForm)
        {
            hostedForm.Dock = DockStyle.Fill;
            this.Controls.Add(hostedForm);
            // Show must come before handle creation so the children are created as visible windows
            // under a shown parent.
            this.Show();
            // Force-create handles through the whole parent-child chain. In the normal
            // path these handles materialize naturally as the launch form parents and
            // paints the ApplicationBrowserForm; in pre-warm they don't, so we do it here.
            var _ = this.Handle;
            // CreateControl builds the hosted form's own handle and child handles, which the
            // browser needs before it can load.
            hostedForm.CreateControl();
            _ = hostedForm.Handle;
            if (hostedForm.Browser != null)
            {
                hostedForm.Browser.CreateControl();
                var chromeHandle = hostedForm.Browser.Handle;
                log.Info($"[PreWarm] Adopted; window=0x{this.Handle.ToInt64():x} " +
                         $"form=0x{hostedForm.Handle.ToInt64():x} " +
                         $"browser=0x{chromeHandle.ToInt64():x}");
            }
            else log.Warn("[PreWarm] Adopted but ApplicationBrowserForm.Browser is null");
        }

        /// <summary>
        /// Keeps Form.Show() from activating this window. Combined with the
        /// WS_EX_TOOLWINDOW + WS_EX_NOACTIVATE set in CreateParams, the hosting window
        /// gets no taskbar entry and no focus steal — and the hosted CEF chain still
        /// gets its HWNDs.
        /// </summary>
        protected override bool ShowWithoutActivation => true;

        /// <summary>
        /// Releases the hosted <see cref="Lornetec.WebFrame.ApplicationBrowserForm"/>
        /// from this hosting window. Called by the claimer's
        /// <see cref="Lornetec.WebFrame.PreWarm.PreWarmedHostToken.TryClaim"/> before
        /// disposing the pre-warm window so it does not dispose the CEF chain.
        /// </summary>
        public void Release(Lornetec.WebFrame.ApplicationBrowserForm hostedForm)
        {
            // Parent is cleared even when the form sits elsewhere, so Release is safe to call when
            // the form was already moved.
            if (ReferenceEquals(hostedForm.Parent, this)) this.Controls.Remove(hostedForm);
            hostedForm.Parent = null;
            this.Hide();
        }
    }
}
