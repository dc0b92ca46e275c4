/*
 * Window that closes itself when the close-selection message arrives.
 */
using CommunityToolkit.Mvvm.Messaging;

using Lornetec.CompareTool.CustomControls;


namespace Lornetec.CompareTool.CompareSelector.MultipleFilesInput
{
    public partial class SelectFromMultipleFiles : LornetecWindowBase
    {
        public SelectFromMultipleFiles()
        {
            InitializeComponent();
            // The registration is weak, so the messenger does not keep this window alive.
            WeakReferenceMessenger.Default.Register<CloseSelectFromMultipleFilesWindowMessage>(this, (_, _) =>
            {
                Close();
            });
        }
    }
}
