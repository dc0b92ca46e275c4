/*
 * Lists the presentations open in running PowerPoint instances as OpenOfficeDocument values.
 * Enumerate finds instances through their top-level windows, or through the running object table
 * when no window turns up, skips hidden unsandboxed instances, and walks each remaining instance's
 * presentations, including those shown in Protected View. Every COM object touched along the way
 * is appended to one shared list, which Enumerate releases in its finally block. The lazy
 * iterators are consumed by AddRange before that release happens. A failure inside one instance,
 * or an unexpected running object table error, sets OfficeInteropSafety.Incomplete so callers can
 * tell the list may be partial.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Office.OpenDocuments;
using log4net;

namespace Lornetec.Office.PowerPoint {
    internal static class PowerPointOpenDocuments {
        private static readonly ILog log = LogManager.GetLogger(typeof(PowerPointOpenDocuments));

        /// <summary>
        /// Used both to match instances found by window and to compare against the running POWERPNT
        /// processes.
        /// </summary>
        private const string PowerPointProcessName = "POWERPNT";

        // MK_E_UNAVAILABLE
        private const int MkEUnavailable = -2147221021;

        /// <summary>
        /// Gathers the documents of every usable instance; COM objects are collected in comObjects
        /// so that all of them are released together, even if enumeration throws.
        /// </summary>
        internal static List<OpenOfficeDocument> Enumerate() {
            var found = new List<OpenOfficeDocument>();
            var comObjects = new List<object>();
            try {
                foreach (OfficeWindowWalker.Instance<Microsoft.Office.Interop.PowerPoint.Application> instance in EnumerateInstances(comObjects)) {
                    try {
                        // Hidden instances are skipped unless they are sandboxed.
                        bool? sandboxed = OfficeInteropSafety.Read(() => (bool?)instance.Application.IsSandboxed, null, "() => (bool?)instance.Application.IsSandboxed");
                        // Example: sandboxed unreadable (null) and Visible msoFalse gives a skip;
                        // sandboxed true keeps the instance even when invisible; a Visible value
                        // that cannot be read is not msoFalse, so the instance is kept.
                        if (sandboxed != true && OfficeInteropSafety.Read(() => (Microsoft.Office.Core.MsoTriState?)instance.Application.Visible, null,
                                                                          "() => (MsoTriState?)instance.Application.Visible") == Microsoft.Office.Core.MsoTriState.msoFalse) {
                            continue;
                        }
                        // AddRange drives the lazy EnumerateInstanceDocuments iterator here,
                        // inside the try, so errors raised while reading presentations land in the
                        // catch below.
                        found.AddRange(EnumerateInstanceDocuments(instance, sandboxed == true, comObjects));
                    }
                    catch (System.Exception ex) {
                        // One failing instance does not stop the others; the flag records that the
                        // result may be missing documents.
                        OfficeInteropSafety.Incomplete = true;
                        log.Warn("Could not completely enumerate an Office instance", ex);
                    }
                }
            }
            finally {
                // Released only after every iterator has finished, because the iterators keep
                // reading from these COM objects until then.
                OfficeInteropSafety.Release(comObjects);
            }
            return found;
        }

        /// <summary>
        /// Finds one instance per process, first by window, then by the running object table; every
        /// path calls CheckRunningProcesses with whatever was found, even an empty list.
        /// </summary>
        private static List<OfficeWindowWalker.Instance<Microsoft.Office.Interop.PowerPoint.Application>> EnumerateInstances(List<object> comObjects) {
            List<OfficeWindowWalker.Instance<Microsoft.Office.Interop.PowerPoint.Application>> instances =
                    OfficeWindowWalker.OnePerProcess(OfficeWindowWalker.FindApplications("PPTFrameClass", "paneClassDC", candidate => {
                                                                                                 switch (candidate) {
                                                                                                     case Microsoft.Office.Interop.PowerPoint.Application application:
                                                                                                         return application;
                                                                                                     case Microsoft.Office.Interop.PowerPoint.DocumentWindow window:
                                                                                                         return window.Application;
                                                                                                     case Microsoft.Office.Interop.PowerPoint.ProtectedViewWindow protectedViewWindow:
                                                                                                         return protectedViewWindow.Application;
                                                                                                     case Microsoft.Office.Interop.PowerPoint.Presentation presentation:
                                                                                                         return presentation.Application;
                                                                                                     case Microsoft.Office.Interop.PowerPoint.Slide slide:
                                                                                                         return slide.Application;
                                                                                                     default:
                                                                                                         return null;
                                                                                                 }
                                                                                             }, comObjects, PowerPointProcessName));
            // Window search succeeded, so the running object table is not consulted.
            if (instances.Count > 0) {
                OfficeWindowWalker.CheckRunningProcesses(PowerPointProcessName, instances);

                return instances;
            }

            // No windows were found; fall back to the running object table.
            Microsoft.Office.Interop.PowerPoint.Application fromRunningObjectTable = ActiveInstanceFromRunningObjectTable();
            if (fromRunningObjectTable == null) {
                OfficeWindowWalker.CheckRunningProcesses(PowerPointProcessName, instances);

                return instances;
            }

            // Added so Enumerate's finally block releases it along with the rest.
            comObjects.Add(fromRunningObjectTable);
            // The window handle is read with 0 as the fallback when it cannot be obtained.
            int hwnd = OfficeInteropSafety.Read(() => fromRunningObjectTable.HWND, 0, "() => fromRunningObjectTable.HWND");
            instances.Add(OfficeWindowWalker.FromWindow(fromRunningObjectTable, hwnd));
            OfficeWindowWalker.CheckRunningProcesses(PowerPointProcessName, instances);
            return instances;
        }

        /// <summary>
        /// The instance GetActiveObject("PowerPoint.Application") would return, or null if there is none.
        /// </summary>
        private static Microsoft.Office.Interop.PowerPoint.Application ActiveInstanceFromRunningObjectTable() {
            // Only COMException is caught; a registered object that is not a PowerPoint
            // Application would surface as a cast error to the caller.
            try {
                return (Microsoft.Office.Interop.PowerPoint.Application)NativeMethods.GetActiveObject("PowerPoint.Application");
            }
            catch (System.Runtime.InteropServices.COMException ex) {
                // Any error other than MK_E_UNAVAILABLE means PowerPoint may be running but
                // unreachable, so the result is flagged incomplete.
                if (ex.ErrorCode != MkEUnavailable) {
                    OfficeInteropSafety.Incomplete = true;
                    log.Debug("Could not reach PowerPoint through the running object table: " + ex.Message);
                }

                return null;
            }
        }

        /// <summary>
        /// Iterator: nothing, not even WindowPresentationPath, runs until the caller starts
        /// enumerating.
        /// </summary>
        private static IEnumerable<OpenOfficeDocument> EnumerateInstanceDocuments(OfficeWindowWalker.Instance<Microsoft.Office.Interop.PowerPoint.Application> instance, bool sandboxed, List<object> comObjects) {
            // Full name of the active presentation, if this instance owns the foreground window.
            string windowPresentationPath = WindowPresentationPath(instance, comObjects);
            // The enumerator is disposed by using, so the EnumeratePresentations iterator is
            // closed even when the loop ends early or throws.
            using (IEnumerator<(Microsoft.Office.Interop.PowerPoint.Presentation presentation, bool protectedView)> documents = EnumeratePresentations(instance.Application, sandboxed, comObjects).GetEnumerator()) {
                while (documents.MoveNext()) {
                    Microsoft.Office.Interop.PowerPoint.Presentation presentation = documents.Current.presentation;
                    string name = OfficeInteropSafety.Read(() => presentation.Name, "", "() => presentation.Name");
                    // A presentation whose name is empty or unreadable cannot be listed and is
                    // skipped.
                    if (string.IsNullOrEmpty(name)) {
                        continue;
                    }
                    // A presentation without windows is skipped, unless it is in Protected View.
                    Microsoft.Office.Interop.PowerPoint.DocumentWindows windows = OfficeInteropSafety.Read(() => presentation.Windows, null, "() => presentation.Windows");
                    // Added before the count check so it is released even when the presentation is
                    // then skipped.
                    comObjects.Add(windows);
                    // If windows is null, windows?.Count is null and null == 0 is false, so the
                    // presentation is kept; only a readable count of 0 outside Protected View
                    // skips it.
                    if (!documents.Current.protectedView && OfficeInteropSafety.Read(() => (int?)windows?.Count, null, "() => (int?)windows!.Count") == 0) {
                        continue;
                    }
                    string path = OfficeInteropSafety.Read(() => presentation.Path, null, "() => presentation.Path");
                    // An empty path means an unsaved document.
                    string fullPath = path == "" ? "" : OfficeInteropSafety.Read(() => presentation.FullName, "", "() => presentation.FullName");
                    // A saved presentation whose FullName cannot be read is dropped rather than
                    // listed without a path.
                    if (path != "" && string.IsNullOrEmpty(fullPath)) {
                        continue;
                    }

                    // The last argument is true only for a saved presentation whose full name
                    // matches the foreground one, compared ignoring case; unsaved documents never
                    // match.
                    yield return new OpenOfficeDocument(OfficeHost.PowerPoint,
                                                        fullPath,
                                                        name,
                                                        !string.IsNullOrEmpty(fullPath) && string.Equals(fullPath, windowPresentationPath, System.StringComparison.OrdinalIgnoreCase));
                }
            }
        }

        /// <summary>
        /// The presentations of the instance, followed by those open in Protected View.
        /// </summary>
        private static IEnumerable<(Microsoft.Office.Interop.PowerPoint.Presentation presentation, bool protectedView)> EnumeratePresentations(Microsoft.Office.Interop.PowerPoint.Application application, bool sandboxed, List<object> comObjects) {
            // Each presentation is yielded as soon as it is reached, and comObjects grows while
            // the caller iterates.
            Microsoft.Office.Interop.PowerPoint.Presentations presentations = application.Presentations;
            comObjects.Add(presentations);
            foreach (Microsoft.Office.Interop.PowerPoint.Presentation presentation in presentations.Cast<Microsoft.Office.Interop.PowerPoint.Presentation>().Distinct())
            {
                comObjects.Add(presentation);

                // Ordinary presentations inherit the instance's sandboxed flag, so in a sandboxed
                // instance they bypass the no-windows check just as Protected View ones do.
                yield return (presentation, sandboxed);
            }

            // Read only after all regular presentations have been yielded.
            Microsoft.Office.Interop.PowerPoint.ProtectedViewWindows protectedViewWindows = OfficeInteropSafety.Read(() => application.ProtectedViewWindows, null, "() => application.ProtectedViewWindows");
            // ProtectedViewWindows may be unavailable; then there is nothing more to list.
            if (protectedViewWindows == null) {
                yield break;
            }

            comObjects.Add(protectedViewWindows);
            foreach (Microsoft.Office.Interop.PowerPoint.ProtectedViewWindow protectedViewWindow in protectedViewWindows.Cast<Microsoft.Office.Interop.PowerPoint.ProtectedViewWindow>().Distinct())
            {
                comObjects.Add(protectedViewWindow);
                // A Protected View window whose presentation cannot be read is skipped instead of
                // stopping the loop.
                Microsoft.Office.Interop.PowerPoint.Presentation presentation = OfficeInteropSafety.Read(() => protectedViewWindow.Presentation, null, "() => protectedViewWindow.Presentation");
                if (presentation == null) {
                    continue;
                }
                comObjects.Add(presentation);
                yield return (presentation, true);
            }
        }

        /// <summary>
        /// Returns the full name of the instance's active presentation only when the instance's
        /// process owns the foreground window; otherwise null.
        /// </summary>
        private static string WindowPresentationPath(OfficeWindowWalker.Instance<Microsoft.Office.Interop.PowerPoint.Application> instance, List<object> comObjects) {
            // Finds which process owns the window the user is currently working in.
            NativeMethods.GetWindowThreadProcessId(NativeMethods.GetForegroundWindow(), out uint foregroundProcessId);
            uint processId = instance.ProcessId;
            // A ProcessId of 0 means the instance did not record its process, so it is derived
            // from the application's main window handle.
            if (processId == 0) {
                int? hwnd = OfficeInteropSafety.Read(() => (int?)instance.Application.HWND, null, "() => (int?)instance.Application.HWND");
                // Without a window handle the owning process cannot be determined, so no
                // presentation is treated as active.
                if (!hwnd.HasValue) {
                    return null;
                }

                NativeMethods.GetWindowThreadProcessId(new System.IntPtr(hwnd.Value), out processId);
            }
            if (processId != foregroundProcessId) {
                return null;
            }

            // Each link of ActiveWindow, then Presentation, then FullName is read through
            // OfficeInteropSafety.Read, and every object obtained is queued for release.
            Microsoft.Office.Interop.PowerPoint.DocumentWindow window = OfficeInteropSafety.Read(() => instance.Application.ActiveWindow, null, "() => instance.Application.ActiveWindow");
            comObjects.Add(window);
            Microsoft.Office.Interop.PowerPoint.Presentation presentation = OfficeInteropSafety.Read(() => window!.Presentation, null, "() => active!.Presentation");
            comObjects.Add(presentation);
            return OfficeInteropSafety.Read(() => presentation!.FullName, null, "() => presentation!.FullName");
        }
    }
}
