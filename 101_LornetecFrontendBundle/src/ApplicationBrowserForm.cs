/*
 * Provides a borderless white window that hosts one ChromiumWebBrowser. InitializeComponent fills
 * the form with a ToolStripContainer whose four tool strip panels are hidden. AddBrowser then
 * places the browser in a content panel that covers the whole client area, and OnShown gives it
 * focus.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CefSharp;
using CefSharp.WinForms;

namespace Lornetec.FrontendBundle
{
    public class ApplicationBrowserForm : Form
    {
        ChromiumWebBrowser browser;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ToolStripContainer toolStripContainer;

        public ApplicationBrowserForm()
        {
            InitializeComponent();
            Text = "CefSharp";
            FormBorderStyle = FormBorderStyle.None;
            BackColor = Color.White;
            // Both the container and its content panel are set to white, so the whole area matches
            // the form's background.
            toolStripContainer.BackColor = Color.White;
            toolStripContainer.ContentPanel.BackColor = Color.White;
        }

        public void AddBrowser(ChromiumWebBrowser browser)
        {
            this.browser = browser;
            browser.BackColor = Color.White;
            toolStripContainer.ContentPanel.Controls.Add(browser);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            // The null check covers a form that is shown before AddBrowser has supplied a browser.
            browser?.Focus();
        }

        public ChromiumWebBrowser Browser => browser;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.toolStripContainer = new System.Windows.Forms.ToolStripContainer();
            this.toolStripContainer.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStripContainer
            // 
            this.toolStripContainer.ContentPanel.Size = new System.Drawing.Size(730, 490);
            this.toolStripContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toolStripContainer.TopToolStripPanelVisible = false;
            this.toolStripContainer.BottomToolStripPanelVisible = false;
            this.toolStripContainer.LeftToolStripPanelVisible = false;
            this.toolStripContainer.RightToolStripPanelVisible = false;
            this.toolStripContainer.Location = new System.Drawing.Point(0, 0);
            this.toolStripContainer.Name = "toolStripContainer";
            this.toolStripContainer.Size = new System.Drawing.Size(730, 490);
            this.toolStripContainer.TabIndex = 0;
            this.toolStripContainer.Text = "toolStripContainer1";
            // 
            // ApplicationBrowserForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(730, 490);
            this.Controls.Add(this.toolStripContainer);
            this.Name = "ApplicationBrowserForm";
            this.Text = "ApplicationBrowserForm";
            this.toolStripContainer.ResumeLayout(false);
            this.toolStripContainer.PerformLayout();
            this.ResumeLayout(false);
        }
    }

}
