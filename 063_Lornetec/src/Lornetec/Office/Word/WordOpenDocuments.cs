/*
 * Builds the list of documents open in Word as OpenOfficeDocument records. Enumerate gets one Word
 * instance per process, first from top-level windows and otherwise from the running object table.
 * It skips hidden instances that are not sandboxed. For each remaining instance it reads the
 * regular and Protected View documents and drops unnamed, invisible and template ones. It marks as
 * active the document that matches the active document of the instance owning the foreground
 * window. COM objects obtained along the way go into one shared list, which Enumerate releases
 * only after all reading has finished.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Lornetec.Office.OpenDocuments;
using log4net;
using Microsoft.Office.Interop.Word;

namespace Lornetec.Office.Word;

/// <summary>
/// Lists the documents open in running Word instances, reached through
/// their windows or through the running object table, including the
/// documents shown in Protected View.
/// </summary>
internal static class WordOpenDocuments
{
    private static readonly ILog Logger = LogManager.GetLogger(
        typeof(WordOpenDocuments));

    internal static List<OpenOfficeDocument> Enumerate()
    {
        // Stays empty when no Word instance is found; a failing instance only loses its own
        // documents, and the other instances are still read.
        List<OpenOfficeDocument> documents = [];
        // Shared by every helper so that each COM object stays alive while its properties are read
        // and is released once, in the finally block below.
        List<object> comObjects = [];

        try
        {
            foreach (var instance in EnumerateWordApplications(comObjects))
            {
                try
                {
                    // A hidden instance is skipped unless it runs sandboxed.
                    bool sandboxed = OfficeInteropSafety.Read(
                        () => (bool?)instance.Application.IsSandboxed) == true;
                    // Read yields null when a property cannot be read, so only an explicit Visible
                    // of false skips the instance; an unreadable IsSandboxed counts as not
                    // sandboxed.
                    if (!sandboxed &&
                        OfficeInteropSafety.Read(
                            () => (bool?)instance.Application.Visible)
                        == false)
                    {
                        continue;
                    }

                    // EnumerateDocuments is lazy, so its COM calls actually run inside AddRange
                    // here; that keeps their exceptions inside this per-instance catch.
                    documents.AddRange(EnumerateDocuments(instance, sandboxed, comObjects));
                }
                catch (Exception exception)
                {
                    // Marks the overall result as partial without stopping the loop over the
                    // remaining instances.
                    OfficeInteropSafety.Incomplete = true;
                    Logger.Warn(
                        "Could not completely enumerate an Office instance",
                        exception);
                }
            }
        }
        finally
        {
            // Runs even when enumeration throws, and only after every lazy iterator has been fully
            // consumed.
            OfficeInteropSafety.Release(comObjects);
        }

        return documents;
    }

    /// <summary>
    /// Word instances, found through their windows first and through the
    /// running object table when no window yields one.
    /// </summary>
    private static List<OfficeWindowWalker.Instance<Microsoft.Office.Interop.Word.Application>>
        EnumerateWordApplications(List<object> comObjects)
    {
        // The selector maps whatever object a Word window yields (application, window, Protected
        // View window or document) to its Application; any other object gives null.
        List<OfficeWindowWalker.Instance<Microsoft.Office.Interop.Word.Application>>
            instances = OfficeWindowWalker.OnePerProcess(
                OfficeWindowWalker.FindApplications(
                    "OpusApp",
                    "_WwG",
                    obj => obj switch
                    {
                        Microsoft.Office.Interop.Word.Application application
                            => application,
                        Window window => window.Application,
                        ProtectedViewWindow protectedView
                            => protectedView.Application,
                        Document document => document.Application,
                        _ => null,
                    },
                    comObjects,
                    "WINWORD"));
        // When windows produced instances, the running object table is not consulted.
        if (instances.Count > 0)
        {
            OfficeWindowWalker.CheckRunningProcesses(
                "WINWORD",
                instances);
            return instances;
        }

        // The running object table yields at most the one registered instance, so this path adds a
        // single entry.
        var fromRunningObjectTable = TryGetRunningObjectTableWord();
        if (fromRunningObjectTable is null)
        {
            OfficeWindowWalker.CheckRunningProcesses(
                "WINWORD",
                instances);
            return instances;
        }

        comObjects.Add(fromRunningObjectTable);
        Window? window = OfficeInteropSafety.Read(
            () => fromRunningObjectTable.ActiveWindow);
        comObjects.Add(window!);
        // An unreadable handle falls back to 0.
        int hwnd = OfficeInteropSafety.Read(() => window!.Hwnd, 0);
        instances.Add(OfficeWindowWalker.FromWindow(
            fromRunningObjectTable,
            hwnd));
        OfficeWindowWalker.CheckRunningProcesses(
            "WINWORD",
            instances);
        return instances;
    }

    private static Microsoft.Office.Interop.Word.Application?
        TryGetRunningObjectTableWord()
    {
        try
        {
            return (Microsoft.Office.Interop.Word.Application)NativeMethods
                .GetActiveObject("Word.Application");
        }
        catch (COMException exception)
        {
            // MK_E_UNAVAILABLE: no instance registered.
            if (exception.ErrorCode != unchecked((int)0x800401E3))
            {
                // Any COM error other than MK_E_UNAVAILABLE marks the result as incomplete; both
                // cases return null.
                OfficeInteropSafety.Incomplete = true;
                Logger.Debug(
                    "Could not reach Word through the running object table: " +
                        exception.Message);
            }

            return null;
        }
    }

    private static IEnumerable<OpenOfficeDocument> EnumerateDocuments(
        OfficeWindowWalker.Instance<Microsoft.Office.Interop.Word.Application>
            instance,
        bool sandboxed,
        List<object> comObjects)
    {
        // Computed once per instance, before its documents are walked, so every document compares
        // against the same value.
        string? active = GetActiveDocumentPath(instance, comObjects);

        var application = instance.Application;

        foreach (var (document, isSandboxed) in
            EnumerateWordDocuments(application, sandboxed, comObjects))
        {
            string title = OfficeInteropSafety.Read(
                () => document.Name, "");
            // Sandboxed documents skip the window-visibility check; an unreadable name counts as
            // empty and drops the document.
            if (string.IsNullOrEmpty(title) ||
                (!isSandboxed && !IsVisibleDocument(document, comObjects)))
            {
                continue;
            }

            var documentType = OfficeInteropSafety.Read(
                () => (WdDocumentType?)document.Type);
            // A null type from an unreadable property does not exclude the document.
            if (documentType == WdDocumentType.wdTypeTemplate)
                continue;

            string? path = OfficeInteropSafety.Read(() => document.Path);
            // An empty Path means a document that has never been saved, such as a new blank one.
            // Its name stays "" and it is still returned, but it can never be marked active. When
            // Path is non-empty or unreadable, an empty FullName drops the document.
            string? fullName = path == ""
                ? ""
                : OfficeInteropSafety.Read(
                    () => document.FullName,
                    "");
            if (path != "" && string.IsNullOrEmpty(fullName))
                continue;

            // Active only when the full name is non-empty and equals the foreground instance's
            // active document, ignoring case.
            yield return new OpenOfficeDocument(
                OfficeHost.Word,
                fullName!,
                title,
                !string.IsNullOrEmpty(fullName) &&
                    string.Equals(
                        fullName,
                        active,
                        StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// The full name of the active document, when the instance owns the
    /// foreground window; otherwise null.
    /// </summary>
    private static string? GetActiveDocumentPath(
        OfficeWindowWalker.Instance<Microsoft.Office.Interop.Word.Application>
            instance,
        List<object> comObjects)
    {
        uint foreground;
        // Process id of the process that owns the current foreground window.
        NativeMethods.GetWindowThreadProcessId(
            NativeMethods.GetForegroundWindow(), out foreground);

        uint processId = instance.ProcessId;
        // An instance without a process id gets one from its active window's handle; an unreadable
        // handle means no active document.
        if (processId == 0)
        {
            Window? activeWindow = OfficeInteropSafety.Read(
                () => instance.Application.ActiveWindow);
            comObjects.Add(activeWindow!);

            int? hwnd = OfficeInteropSafety.Read(
                () => (int?)activeWindow!.Hwnd);
            if (hwnd is null)
                return null;

            NativeMethods.GetWindowThreadProcessId(
                new System.IntPtr(hwnd.Value), out processId);
        }

        // Only the instance in the foreground reports an active document.
        if (processId != foreground)
            return null;

        var active = OfficeInteropSafety.Read(
            () => instance.Application.ActiveDocument);
        comObjects.Add(active!);

        return OfficeInteropSafety.Read(
            () => active!.FullName);
    }

    private static bool IsVisibleDocument(
        Microsoft.Office.Interop.Word.Document document,
        List<object> comObjects)
    {
        var windows = OfficeInteropSafety.Read(() => document.Windows);
        comObjects.Add(windows!);

        int? count = windows is null
            ? null
            : OfficeInteropSafety.Read(
                () => (int?)windows.Count);
        // When the window count cannot be read, the document is assumed visible.
        if (count is null)
            return true;

        // Word collections are 1-based, so indexing runs from 1 through Count.
        for (int position = 1; position <= count.Value; position++)
        {
            var window = OfficeInteropSafety.Read(
                () => windows![position]);
            comObjects.Add(window!);

            // A window whose Visible cannot be read counts as visible; the first such window ends
            // the search.
            if (OfficeInteropSafety.Read(
                    () => (bool?)window!.Visible) != false)
            {
                return true;
            }
        }

        return false;
    }

    private static IEnumerable<(Microsoft.Office.Interop.Word.Document, bool)>
        EnumerateWordDocuments(
            Microsoft.Office.Interop.Word.Application application,
            bool sandboxed,
            List<object> comObjects)
    {
        var documents = application.Documents;
        comObjects.Add(documents);

        // Distinct drops repeated references so a document is not yielded twice; each one is
        // registered for release before it is handed out.
        foreach (var document in documents.Cast<Document>().Distinct())
        {
            comObjects.Add(document);
            yield return (document, sandboxed);
        }

        var protectedViewWindows = OfficeInteropSafety.Read(
            () => application.ProtectedViewWindows);
        if (protectedViewWindows is null)
            yield break;

        comObjects.Add(protectedViewWindows);
        foreach (var protectedViewWindow in
            protectedViewWindows.Cast<ProtectedViewWindow>().Distinct())
        {
            comObjects.Add(protectedViewWindow);
            var document = OfficeInteropSafety.Read(
                () => protectedViewWindow.Document);
            if (document is null)
                continue;

            comObjects.Add(document);
            // Protected View documents are always flagged as sandboxed, which exempts them from
            // the visibility check in EnumerateDocuments.
            yield return (document, true);
        }
    }
}
