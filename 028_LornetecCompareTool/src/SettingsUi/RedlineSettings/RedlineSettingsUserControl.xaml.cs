/*
 * Code-behind for the redline settings view that only loads its XAML-defined component tree.
 */
using System.Windows;
using System.Windows.Controls;
using Lornetec.WPF;

namespace Lornetec.CompareTool.SettingsUi.RedlineSettings
{
    public partial class RedlineSettingsUserControl : UserControl
    {
        public RedlineSettingsUserControl()
        {
            InitializeComponent();
        }
    }
}
