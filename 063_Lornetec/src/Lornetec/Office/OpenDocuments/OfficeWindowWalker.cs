/*
 * Finds running Office application objects by walking top-level windows of one class, keeping
 * those owned by the named process, and asking their document child windows for an accessibility
 * object that a caller-supplied coercion turns into the application type. Every COM object
 * obtained goes into a caller-owned list for later release. It yields at most one instance per
 * process and logs processes whose windows gave no object. Helper methods dedupe instances by
 * process, build an instance from a window handle, and set the shared Incomplete flag when a
 * process cannot be identified or is left unattached.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using log4net;

namespace Lornetec.Office.OpenDocuments
{
    internal static class OfficeWindowWalker
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(OfficeWindowWalker));

        /// <summary>
        /// Walks top-level windows of mainWindowClass one by one. The first document child window
        /// whose object coerces to a non-null TApplication becomes that process's instance.
        /// </summary>
        internal static List<Instance<TApplication>> FindApplications<TApplication>(
            string mainWindowClass, string documentWindowClass,
            Func<object, TApplication> coerce, List<object> comObjects, string processName)
            where TApplication : class
        {
            var instances = new List<Instance<TApplication>>();
            var processesWithWindows = new HashSet<uint>();

            for (var main = NativeMethods.FindWindowEx(IntPtr.Zero, IntPtr.Zero, mainWindowClass, null);
                 main != IntPtr.Zero;
                 main = NativeMethods.FindWindowEx(IntPtr.Zero, main, mainWindowClass, null))
            {
                NativeMethods.GetWindowThreadProcessId(main, out var processId);
                // Windows of the right class owned by another program are skipped, and so are
                // windows whose process cannot be looked up.
                if (!IsProcess(processId, processName))
                {
                    continue;
                }

                // Every matching process is recorded, whether or not it gets attached, so the
                // unattached ones can be reported later.
                processesWithWindows.Add(processId);
                // A process can own several main windows; once one of them has produced an
                // instance, its other windows are ignored.
                if (instances.Any(instance => instance.ProcessId == processId))
                {
                    continue;
                }

                foreach (var child in FindChildWindows(main, documentWindowClass))
                {
                    var arguments = AccessibleObjectFromWindow(child);
                    if (arguments == null)
                    {
                        continue;
                    }

                    // The raw object is recorded before coercion, so it is still released if
                    // coercion throws or returns null.
                    comObjects.Add(arguments);
                    TApplication application;
                    try
                    {
                        application = coerce(arguments);
                    }
                    catch (Exception)
                    {
                        continue;
                    }

                    if (application == null)
                    {
                        continue;
                    }

                    // When coercion returns a different object than its input, that object also
                    // needs releasing, so it is recorded too.
                    if (!ReferenceEquals(application, arguments))
                    {
                        comObjects.Add(application);
                    }

                    instances.Add(new Instance<TApplication>(application, processId));
                    // One instance per process is enough, so the remaining child windows of this
                    // main window are not tried.
                    break;
                }
            }

            // Example: if processes 10 and 20 had windows and only 10 was attached, 20 is logged.
            var unattachedProcesses = processesWithWindows
                .Except(instances.Select(instance => instance.ProcessId))
                .ToArray();
            if (unattachedProcesses.Length != 0)
            {
                Log.Debug($"Window attachment unavailable for {mainWindowClass} processes: {string.Join(", ", unattachedProcesses)}");
            }

            return instances;
        }

        /// <summary>
        /// Keeps the first instance for each process ID in list order and drops the later ones.
        /// </summary>
        internal static List<Instance<TApplication>> OnePerProcess<TApplication>(
            List<Instance<TApplication>> instances)
            where TApplication : class
        {
            var seen = new HashSet<uint>();
            return instances.Where(instance => seen.Add(instance.ProcessId)).ToList();
        }

        /// <summary>
        /// Builds an instance from a handle that Office reports. A process ID of 0 means the lookup
        /// failed, and the run is marked incomplete.
        /// </summary>
        internal static Instance<TApplication> FromWindow<TApplication>(TApplication application, int windowHandle) where TApplication : class
        {
            NativeMethods.GetWindowThreadProcessId(new IntPtr(windowHandle), out var processId);
            if (processId == 0)
            {
                OfficeInteropSafety.Incomplete = true;
            }

            return new Instance<TApplication>(application, processId);
        }

        private static bool IsProcess(uint processId, string processName)
        {
            try
            {
                // The process can exit between the window enumeration and this lookup. The
                // resulting exception is caught below and counts as not matching.
                using var process = Process.GetProcessById((int)processId);
                return string.Equals(process.ProcessName, processName, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception ex)
            {
                OfficeInteropSafety.Incomplete = true;
                Log.Debug("Could not identify an Office window's process", ex);
                return false;
            }
        }

        /// <summary>
        /// Marks the run incomplete when a process with the name, in this session, has no instance,
        /// so its documents may be missing from the result.
        /// </summary>
        internal static void CheckRunningProcesses<TApplication>(string processName, List<Instance<TApplication>> instances) where TApplication : class
        {
            try
            {
                using var current = Process.GetCurrentProcess();
                foreach (var process in Process.GetProcessesByName(processName))
                {
                    using (process)
                    {
                        // Processes in other sessions are ignored, since this session's windows
                        // cannot reach them.
                        if (process.SessionId != current.SessionId || instances.Any(instance => instance.ProcessId == process.Id))
                        {
                            continue;
                        }

                        OfficeInteropSafety.Incomplete = true;
                        Log.Debug($"Unattached {processName} process: {process.Id}");
                    }
                }
            }
            catch (Exception ex)
            {
                OfficeInteropSafety.Incomplete = true;
                Log.Debug($"Could not inspect {processName} processes", ex);
            }
        }

        /// <summary>
        /// Collects every descendant window of main whose class name matches exactly. The callback
        /// returns true so the enumeration continues to the end.
        /// </summary>
        private static List<IntPtr> FindChildWindows(IntPtr main, string childClass)
        {
            var found = new List<IntPtr>();
            var context = IntPtr.Zero;
            NativeMethods.EnumChildWindows(main, (IntPtr hwnd, ref IntPtr _) =>
            {
                if (ClassNameOf(hwnd) == childClass)
                {
                    found.Add(hwnd);
                }
                return true;
            }, ref context);
            return found;
        }

        /// <summary>
        /// Class names longer than the 128-character buffer come back cut off, and a failed call
        /// gives an empty string, which matches no class.
        /// </summary>
        private static string ClassNameOf(IntPtr hwnd)
        {
            var builder = new StringBuilder(128);
            return NativeMethods.GetClassName(hwnd, builder, builder.Capacity) <= 0
                ? ""
                : builder.ToString();
        }

        /// <summary>
        /// Requests the window's native object model through the interface and object IDs passed. A
        /// negative HRESULT means failure and gives null.
        /// </summary>
        private static object AccessibleObjectFromWindow(IntPtr window)
        {
            object applicationArguments = null;
            var iid = new Guid("00020400-0000-0000-C000-000000000046");
            return NativeMethods.AccessibleObjectFromWindow(window, 0xFFFFFFF0, ref iid,
                ref applicationArguments) < 0
                ? null
                : applicationArguments;
        }

        /// <summary>
        /// Pairs an application object with the ID of the process that owns it, which is the key
        /// for deduplication and unattached-process checks.
        /// </summary>
        internal readonly struct Instance<TApplication> where TApplication : class
        {
            public Instance(TApplication application, uint processId)
            {
                Application = application;
                ProcessId = processId;
            }

            public TApplication Application { get; }

            public uint ProcessId { get; }
        }
    }
}
