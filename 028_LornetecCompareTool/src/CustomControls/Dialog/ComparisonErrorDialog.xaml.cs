/*
 * A dialog window that loads its XAML content and exposes CloseWindow, whose event-handler
 * signature lets a view-model event close it.
 */
using System;
using Lornetec.CompareTool.CompareSelector;

namespace Lornetec.CompareTool.CustomControls.Dialog;

public partial class ComparisonErrorDialog 
    : LornetecWindowBase
{
    public ComparisonErrorDialog()
    {
        InitializeComponent();
    }

    public void CloseWindow(object sender, EventArgs e)
    {
        Close();
    }
}
