/*
 * Code-behind for the update progress window; it loads its XAML and inherits system-menu removal
 * from CustomWindow.
 */
using Lornetec.CompareTool.CustomControls;
using System.Windows;
using ElraVan.WebHost;

namespace Lornetec.CompareTool.Updater
{
    /// <summary>
    /// Interaction logic for UpdateProgressWindow.xaml
    /// </summary>
    public partial class UpdateProgressWindow : CustomWindow
    {
        public UpdateProgressWindow()
        {
            InitializeComponent();
        }
    }
}
