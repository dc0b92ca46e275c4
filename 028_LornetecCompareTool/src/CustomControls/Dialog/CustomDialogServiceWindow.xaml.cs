/*
 * Code-behind for the dialog window; CloseWindow matches the EventHandler signature, so a view
 * model's close event can close the window.
 */
using System;
using Lornetec.CompareTool.CompareSelector;

namespace Lornetec.CompareTool.CustomControls.Dialog
{
    /// <summary>
    /// Interaction logic for CustomDialogServiceWindow.xaml
    /// </summary>
    public partial class CustomDialogServiceWindow : LornetecWindowBase
    {
        public CustomDialogServiceWindow()
        {
            InitializeComponent();
        }

        public void CloseWindow(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
