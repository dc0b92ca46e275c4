/*
 * Code-behind for a WPF user control; its constructor only loads the layout defined in the markup.
 */
using System.Windows.Controls;

namespace Lornetec.CompareTool.SettingsUi.RedlineSettings
{
    public partial class CellStyleSettingsControl : UserControl
    {
        public CellStyleSettingsControl()
        {
            InitializeComponent();
        }
    }
}
