/*
 * Code-behind for the checklist user control; the constructor only loads its markup.
 */
using System.Windows.Controls;

namespace Lornetec.CompareTool.SystemVerificationControl
{
    public partial class ValidationChecklistUserControl : UserControl
    {
        public ValidationChecklistUserControl()
        {
            InitializeComponent();
        }
    }
}
