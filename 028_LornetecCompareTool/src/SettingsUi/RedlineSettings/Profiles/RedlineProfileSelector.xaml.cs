using System.Windows.Controls;

namespace Lornetec.CompareTool.SettingsUi.RedlineSettings.Profiles
{
    /// <summary>
    /// A combobox for selecting a redline profile.
    /// </summary>
    public partial class RedlineProfileSelector : UserControl
    {
        /// <summary>
        /// Only builds the XAML; the options are supplied from outside.
        /// </summary>
        public RedlineProfileSelector()
        {
            InitializeComponent();
        }
    }
}
