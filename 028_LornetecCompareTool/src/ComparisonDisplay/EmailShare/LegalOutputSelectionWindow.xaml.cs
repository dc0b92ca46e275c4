/*
 * Dialog window whose CloseWindow matches the EventHandler signature, so it can be attached to a
 * view model's CloseWindowEventHandler and close the window when that event is raised.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Lornetec.CompareTool.CompareSelector;

namespace Lornetec.CompareTool.ComparisonDisplay.EmailShare
{
    /// <summary>
    /// Interaction logic for LegalOutputSelectionWindow.xaml
    /// </summary>
    public partial class LegalOutputSelectionWindow : LornetecWindowBase
    {
        public LegalOutputSelectionWindow()
        {
            InitializeComponent();
        }
        
        public void CloseWindow(object sender, EventArgs e)
        {
            Close();
        }
    }
}
