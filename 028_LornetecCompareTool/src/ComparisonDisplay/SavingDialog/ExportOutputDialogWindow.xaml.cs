/*
 * Code-behind for the export dialog; CloseWindow has an event handler signature so a view model
 * event can close the window.
 */
using System;
using Lornetec.CompareTool.CompareSelector;

namespace Lornetec.CompareTool.ComparisonDisplay.SavingDialog;

public partial class ExportOutputDialogWindow : LornetecWindowBase
{
    public ExportOutputDialogWindow()
    {
        InitializeComponent();
    }

    public void CloseWindow(object sender, EventArgs e)
    {
        Close();
    }
}
