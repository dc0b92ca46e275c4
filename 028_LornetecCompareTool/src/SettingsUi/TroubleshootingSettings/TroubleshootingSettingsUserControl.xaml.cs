/*
 * Code-behind for a WPF user control whose constructor does nothing but load its markup-defined
 * layout.
 */
using System.Windows.Controls;

namespace Lornetec.CompareTool.SettingsUi.TroubleshootingSettings
{
    public partial class TroubleshootingSettingsUserControl : UserControl
    {
        public TroubleshootingSettingsUserControl()
        {
            InitializeComponent();
        }
    }
}
