/*
 * Lets the user pick files through the "Open Worldox" file dialog, run through the dispatcher
 * wrapper, and turns each chosen path into a WorldoxFileDescriptor. When the app is not in the
 * foreground, it first starts a background attempt to raise that dialog and does not wait for it.
 */
using Lornetec.Dms.Local;
using Lornetec.Utilities.NetFramework.Windows;
using log4net;
using System.Reflection;
using Lornetec.Utilities.NetFramework.WindowActivation;

namespace Lornetec.Dms.Worldox
{
    public class WorldoxInputFileSelector(FileDialogService fileDialogService, IDispatcherWrapper dispatcherWrapper) : IInputFileSelector<WorldoxFileDescriptor>
    {
        private readonly FileDialogService fileDialogService = fileDialogService;
        private readonly IDispatcherWrapper _dispatcherWrapper = dispatcherWrapper;
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public IEnumerable<WorldoxFileDescriptor> SelectFiles()
        {
            return _dispatcherWrapper.Run(SelectFilesInternal);
        }

        private IEnumerable<WorldoxFileDescriptor> SelectFilesInternal()
        {
            // Activation runs fire-and-forget alongside OpenDialog; the continuation fires only on
            // a fault and just logs a warning, so a failed activation never stops the dialog from
            // opening.
            if (!WindowSurfacing.IsAppForeground())
            {
                //Developer note: Worldox will throw windows lower in the z-index instead of bringing them to the front
                //We select the window with className "#32770" and a title "Open Worldox"
                WindowActivationHelper.ActivateDialogAsync("#32770", "Open Worldox", 100, 10, 50).ContinueWith(activation =>
                    _logger.Warn("Bringing the Worldox picker to the front failed", activation.Exception),
                    CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.Default);
            }

            var result = fileDialogService.OpenDialog("Open Worldox");

            // A cancelled dialog or a null file list yields an empty sequence, never null.
            if (!result.Success || result.Files == null)
            {
                return [];
            }
            
            // Deferred LINQ projection: the descriptors are built each time the caller enumerates
            // the result.
            return result.Files.Select(f => new WorldoxFileDescriptor(f.FilePath));
        }
    }
}
