/*
 * Dialog window whose CloseWindow method has the EventHandler signature, so it can be attached to
 * a view model's CloseWindowEventHandler to close the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Lornetec.CompareTool.CompareSelector;

namespace Lornetec.CompareTool.ComparisonDisplay.EmailShare
{
    /// <summary>
    /// Interaction logic for ExportSelectionWindow.xaml
    /// </summary>
    public partial class ExportSelectionWindow : LornetecWindowBase
    {
        public ExportSelectionWindow()
        {
            InitializeComponent();
        }
        
        public void CloseWindow(object sender, EventArgs e)
        {
            Close();
        }
    }
}
