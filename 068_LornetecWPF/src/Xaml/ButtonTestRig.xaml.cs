/*
 * Code-behind for a user control whose content comes entirely from XAML.
 */
using System.Windows.Controls;

namespace Lornetec.WPF.Xaml
{
    public partial class ButtonTestRig : UserControl
    {
        public ButtonTestRig()
        {
            InitializeComponent();
        }
    }
}
