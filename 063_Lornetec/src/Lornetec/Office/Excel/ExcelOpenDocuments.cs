/*
 * Lists the workbooks open in running Excel processes as OpenOfficeDocument entries. Enumerate
 * gets one application object per process from a window walk, falling back to the running object
 * table, and skips hidden instances that are not sandboxed. For each remaining instance it pulls
 * the workbooks, protected view ones included, through the lazy Documents and Workbooks iterators.
 * Every COM object touched is appended to one shared list, which Enumerate releases in its finally
 * block. A failing instance, or a running object table lookup failing for any reason other than no
 * running object, sets OfficeInteropSafety.Incomplete instead of aborting the listing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Lornetec.Office.OpenDocuments;

namespace Lornetec.Office.Excel
{
    internal static class ExcelOpenDocuments
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ExcelOpenDocuments));

        internal static List<OpenOfficeDocument> Enumerate()
        {
            List<OpenOfficeDocument> documents = new List<OpenOfficeDocument>();
            // Shared by all helpers: every COM reference obtained during enumeration goes here so
            // it is released in one place, even when enumeration throws.
            List<object> comObjects = new List<object>();
            try
            {
                foreach (OfficeWindowWalker.Instance<Microsoft.Office.Interop.Excel.Application> instance in ApplicationInstances(comObjects))
                {
                    // The per-instance try lets a failure in one Excel process mark the result
                    // incomplete while the other instances are still listed.
                    try
                    {
                        // Skip instances known to be hidden, unless they are sandboxed.
                        bool sandboxed = OfficeInteropSafety.Read(() => (bool?)instance.Application.IsSandboxed) == true;
                        // A visibility that cannot be read (null) is not treated as hidden, so
                        // such an instance is still enumerated.
                        if (!sandboxed && OfficeInteropSafety.Read(() => (bool?)instance.Application.Visible) == false) continue;

                        // AddRange drains the lazy Documents iterator here, inside the try, so
                        // every COM object it adds to the list is collected before Release runs in
                        // the finally block.
                        documents.AddRange(Documents(instance, sandboxed, comObjects));
                    }
                    catch (Exception e)
                    {
                        OfficeInteropSafety.Incomplete = true;
                        Logger.Warn("Could not completely enumerate an Office instance", e);
                    }
                }
            }
            finally
            {
                OfficeInteropSafety.Release(comObjects);
            }

            return documents;
        }

        private static List<OfficeWindowWalker.Instance<Microsoft.Office.Interop.Excel.Application>> ApplicationInstances(List<object> comObjects)
        {
            // The window walk comes first, and OnePerProcess reduces its result to one instance
            // per Excel process.
            List<OfficeWindowWalker.Instance<Microsoft.Office.Interop.Excel.Application>> instances =
                OfficeWindowWalker.OnePerProcess(OfficeWindowWalker.FindApplications<Microsoft.Office.Interop.Excel.Application>(
                    "XLMAIN",
                    "EXCEL7",
                    nativeObject => ApplicationFromNativeObject(nativeObject, comObjects),
                    comObjects,
                    "EXCEL"));
            if (instances.Count > 0)
            {
                OfficeWindowWalker.CheckRunningProcesses("EXCEL", instances);
                return instances;
            }

            // Reached only when the window walk found nothing; the single object from the running
            // object table is then wrapped using its own window handle.
            Microsoft.Office.Interop.Excel.Application fromRunningObjectTable = GetActiveObject();
            if (fromRunningObjectTable == null)
            {
                OfficeWindowWalker.CheckRunningProcesses("EXCEL", instances);
                return instances;
            }

            // Registered for release as soon as it is obtained, before any property is read from
            // it.
            comObjects.Add(fromRunningObjectTable);
            int handle = OfficeInteropSafety.Read(() => fromRunningObjectTable.Hwnd);
            instances.Add(OfficeWindowWalker.FromWindow(fromRunningObjectTable, handle));
            OfficeWindowWalker.CheckRunningProcesses("EXCEL", instances);
            return instances;
        }

        private static Microsoft.Office.Interop.Excel.Application ApplicationFromNativeObject(object nativeObject, List<object> comObjects)
        {
            // For a protected view window the application is reached through its workbook, and
            // that intermediate workbook is added to the list so it is released too.
            if (nativeObject is Microsoft.Office.Interop.Excel.ProtectedViewWindow windowProtected)
            {
                Microsoft.Office.Interop.Excel.Workbook workbook = windowProtected.Workbook;
                comObjects.Add(workbook);
                return workbook.Application;
            }

            // Any other kind of object maps to null.
            return nativeObject switch
            {
                Microsoft.Office.Interop.Excel.Application application => application,
                Microsoft.Office.Interop.Excel.Window window => window.Application,
                Microsoft.Office.Interop.Excel.Workbook workbook => workbook.Application,
                _ => null,
            };
        }

        private static Microsoft.Office.Interop.Excel.Application GetActiveObject()
        {
            try { return (Microsoft.Office.Interop.Excel.Application) NativeMethods.GetActiveObject("Excel.Application"); }
            catch (System.Runtime.InteropServices.COMException e)
            {
                // MK_E_UNAVAILABLE only means no running object; everything else marks the result incomplete.
                if (e.ErrorCode != unchecked ((int) 0x800401E3))
                {
                    OfficeInteropSafety.Incomplete = true;
                    Logger.Debug("Could not reach Excel through the running object table: " + e.Message);
                }
                return null;
            }
        }

        private static IEnumerable<OpenOfficeDocument> Documents(OfficeWindowWalker.Instance<Microsoft.Office.Interop.Excel.Application> instance, bool sandboxed, List<object> comObjects)
        {
            // Computed once per instance, before iterating, so every workbook is compared against
            // the same active path.
            string activePath = ActiveWorkbookForInstance(instance, comObjects);
            foreach ((Microsoft.Office.Interop.Excel.Workbook workbook, bool protectedView) in Workbooks(
                instance.Application,
                sandboxed,
                comObjects))
            {
                string name = OfficeInteropSafety.Read(() => workbook.Name, "");
                if (string.IsNullOrEmpty(name)) continue;
                // Protected view workbooks bypass the window visibility check; ordinary ones are
                // listed only when ExplicitlyInspected finds a visible window or cannot tell.
                if (!protectedView && !ExplicitlyInspected(workbook, comObjects)) continue;

                // An empty directory, as for a workbook not yet saved to disk, still yields an
                // entry with an empty path and active false; a saved workbook whose FullName
                // cannot be read is skipped.
                string directory = OfficeInteropSafety.Read(() => workbook.Path);
                string path = directory == "" ? "" : OfficeInteropSafety.Read(() => workbook.FullName, "");
                if (directory != "" && string.IsNullOrEmpty(path)) continue;
                yield return new OpenOfficeDocument(
                    OfficeHost.Excel,
                    path,
                    name,
                    active: !string.IsNullOrEmpty(path) && string.Equals(path, activePath, StringComparison.OrdinalIgnoreCase));
            }
        }

        // Full name of the active workbook in this instance's Excel process.
        // Null when that process is not in the foreground or its active workbook is unknown.
        private static string ActiveWorkbookForInstance(OfficeWindowWalker.Instance<Microsoft.Office.Interop.Excel.Application> instance, List<object> comObjects)
        {
            uint foreground;
            NativeMethods.GetWindowThreadProcessId(NativeMethods.GetForegroundWindow(), out foreground);
            uint process = instance.ProcessId;
            // When ProcessId is 0, the process is derived from the application's window handle
            // instead, and an unreadable handle gives null.
            if (process == 0)
            {
                int? hwnd = OfficeInteropSafety.Read(() => (int?)instance.Application.Hwnd);
                if (hwnd == null) return null;
                NativeMethods.GetWindowThreadProcessId(new IntPtr(hwnd.Value), out process);
            }
            // A foreground window from a different process says nothing about this instance.
            if (process != foreground) return null;

            Microsoft.Office.Interop.Excel.Workbook active = OfficeInteropSafety.Read(() => instance.Application.ActiveWorkbook);
            // The active workbook is registered for release even though only its FullName string
            // is returned.
            comObjects.Add(active);
            return OfficeInteropSafety.Read(() => active!.FullName);
        }

        // Yields the normal workbooks first, then the workbooks of protected view windows.
        private static IEnumerable<(Microsoft.Office.Interop.Excel.Workbook Workbook, bool ProtectedView)> Workbooks(
            Microsoft.Office.Interop.Excel.Application application,
            bool sandboxed,
            List<object> comObjects)
        {
            Microsoft.Office.Interop.Excel.Workbooks workbooks = application.Workbooks;
            comObjects.Add(workbooks);
            // Distinct drops repeated references to the same workbook object, so this loop yields
            // no workbook twice.
            foreach (Microsoft.Office.Interop.Excel.Workbook workbook in
                     workbooks.Cast<Microsoft.Office.Interop.Excel.Workbook>().Distinct())
            {
                comObjects.Add(workbook);
                // For a sandboxed instance these ordinary workbooks are flagged as protected view,
                // which makes Documents skip their window visibility check.
                yield return (workbook, sandboxed);
            }

            Microsoft.Office.Interop.Excel.ProtectedViewWindows protectedWindows =
                OfficeInteropSafety.Read(() => application.ProtectedViewWindows);
            // An unreadable ProtectedViewWindows collection ends the sequence after the normal
            // workbooks.
            if (protectedWindows == null) yield break;
            comObjects.Add(protectedWindows);

            foreach (Microsoft.Office.Interop.Excel.ProtectedViewWindow protectedViewWindow in
                     protectedWindows.Cast<Microsoft.Office.Interop.Excel.ProtectedViewWindow>().Distinct())
            {
                comObjects.Add(protectedViewWindow);
                Microsoft.Office.Interop.Excel.Workbook workbook =
                    OfficeInteropSafety.Read(() => protectedViewWindow.Workbook);
                // A window whose workbook cannot be read is skipped instead of ending the loop.
                if (workbook == null) continue;
                comObjects.Add(workbook);
                yield return (workbook, true);
            }
        }

        private static bool ExplicitlyInspected(Microsoft.Office.Interop.Excel.Workbook workbook, List<object> comObjects)
        {
            Microsoft.Office.Interop.Excel.Windows windows = OfficeInteropSafety.Read(() => workbook.Windows);
            comObjects.Add(windows);
            int? count = windows == null ? null : OfficeInteropSafety.Read(() => (int?)windows.Count);
            // If the window count cannot be read, the workbook is assumed to be inspected, so it
            // is listed instead of being dropped.
            if (count == null) return true;
            // Excel collections are 1-based, so position runs from 1 through count. With two
            // windows, the first Visible false and the second true, the result is true at position
            // 2; with zero windows it is false.
            for (int position = 1; position <= count; position++)
            {
                Microsoft.Office.Interop.Excel.Window window = OfficeInteropSafety.Read(() => windows![position]);
                comObjects.Add(window);
                // An unreadable Visible (null) counts as visible.
                if (OfficeInteropSafety.Read(() => (bool?)window!.Visible) != false) return true;
            }

            return false;
        }
    }
}
