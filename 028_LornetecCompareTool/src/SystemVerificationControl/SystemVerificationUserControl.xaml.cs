/*
 * Code-behind for a user control that only loads its XAML markup in the constructor and holds no
 * logic of its own.
 */
using System.Windows.Controls;

namespace Lornetec.CompareTool.SystemVerificationControl
{
    public partial class SystemVerificationUserControl : UserControl
    {
        public SystemVerificationUserControl()
        {
            InitializeComponent();
        }
    }
}
