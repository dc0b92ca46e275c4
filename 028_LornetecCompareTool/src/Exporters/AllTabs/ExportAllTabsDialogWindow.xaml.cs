/*
 * Code-behind for the export-all-tabs dialog, which builds its XAML-defined content and closes the
 * window when asked.
 */
namespace Lornetec.CompareTool.Exporters.AllTabs;

using System;
using Lornetec.CompareTool.CompareSelector;

public partial class ExportAllTabsDialogWindow
{
    public ExportAllTabsDialogWindow()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Its signature matches EventHandler, so any such event can close the window.
    /// </summary>
    public void CloseWindow(object sender, EventArgs e)
    {
        Close();
    }
}
