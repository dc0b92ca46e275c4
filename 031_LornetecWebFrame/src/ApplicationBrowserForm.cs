/*
 * Hosts one Chromium browser control in a borderless white window. The constructor builds a
 * ToolStripContainer that fills the form with all its tool strip panels hidden. AddBrowser places
 * the browser in that container's content panel, and the browser gets focus once the form is first
 * shown.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using CefSharp;
using CefSharp.WinForms;

namespace Lornetec.WebFrame;

public class ApplicationBrowserForm : Form
{
    private ChromiumWebBrowser browser;
    private IContainer components;
    private ToolStripContainer toolStripContainer;

    public ApplicationBrowserForm()
    {
        this.InitializeComponent();

        this.Text = "CefSharp";
        this.FormBorderStyle = FormBorderStyle.None;
        this.BackColor = Color.White;
        this.toolStripContainer.BackColor = Color.White;
        this.toolStripContainer.ContentPanel.BackColor = Color.White;
    }

    public void AddBrowser(ChromiumWebBrowser browser)
    {
        this.browser = browser;
        browser.BackColor = Color.White;
        this.toolStripContainer.ContentPanel.Controls.Add(browser);
    }

    protected override void OnShown(EventArgs e)
    {
        base.OnShown(e);
        // Null-conditional because the form can be shown before AddBrowser has been called.
        this.browser?.Focus();
    }

    public ChromiumWebBrowser Browser => this.browser;

    protected override void Dispose(bool disposing)
    {
        if (disposing && (this.components != null))
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.toolStripContainer = new ToolStripContainer();
        this.toolStripContainer.SuspendLayout();
        this.SuspendLayout();
        this.toolStripContainer.ContentPanel.Size = new Size(730, 490);
        this.toolStripContainer.Dock = DockStyle.Fill;
        this.toolStripContainer.TopToolStripPanelVisible = false;
        this.toolStripContainer.BottomToolStripPanelVisible = false;
        this.toolStripContainer.LeftToolStripPanelVisible = false;
        this.toolStripContainer.RightToolStripPanelVisible = false;
        this.toolStripContainer.Location = new Point(0, 0);
        this.toolStripContainer.Name = "toolStripContainer";
        this.toolStripContainer.Size = new Size(730, 490);
        this.toolStripContainer.TabIndex = 0;
        this.toolStripContainer.Text = "toolStripContainer1";
        this.AutoScaleDimensions = new SizeF(6F, 13F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.ClientSize = new Size(730, 490);
        this.Controls.Add(this.toolStripContainer);
        this.Name = "ApplicationBrowserForm";
        this.Text = "ApplicationBrowserForm";
        this.toolStripContainer.ResumeLayout(false);
        this.toolStripContainer.PerformLayout();
        this.ResumeLayout(false);
    }
}
