/*
 * Window code-behind that closes the window when a CloseSaveFileFromViewerWindowMessage arrives on
 * the default weak-reference messenger.
 */
using CommunityToolkit.Mvvm.Messaging;

using Lornetec.CompareTool.CompareSelector;

// ReSharper disable once CheckNamespace
namespace Lornetec.CompareTool.ComparisonDisplay.SaveFileFromViewerDialog
{
    public partial class SaveFileFromViewerWindow : LornetecWindowBase
    {
        public SaveFileFromViewerWindow()
        {
            InitializeComponent();

            // The registration is weak, so the messenger alone does not keep a closed window
            // alive.
            WeakReferenceMessenger.Default.Register<CloseSaveFileFromViewerWindowMessage>(this, (_, _) =>
            {
                Close();
            });
        }
    }
}
