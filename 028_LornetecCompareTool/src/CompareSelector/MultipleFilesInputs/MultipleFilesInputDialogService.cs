/*
 * Builds and shows two modal file-choice dialogs: one picks an older and a newer file for
 * comparison, the other checks any number of files. Each call turns the incoming files into
 * MultiSelectItem rows with formatted modified and author text. It fills the view model either
 * directly or through its minor-version filter, and preselects the caller's current files by file
 * identity. It then shows the window and reads the result once the window closes. Both entry
 * points hold the same lock for the whole dialog, so callers on other threads wait until the open
 * dialog is closed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Lornetec.CompareTool.CustomControls;
using Lornetec.Dms.InputFile;
using Lornetec.Dms.Local;
using Lornetec.Utilities.NetFramework.Extensions;
using Lornetec.Utilities.NetFramework.Windows;
using Txt = Lornetec.Culture;

namespace Lornetec.CompareTool.CompareSelector.MultipleFilesInputs
{
    public class MultipleFilesInputDialogService
    {
        private readonly IDispatcherWrapper _dispatcherWrapper;
        private readonly IWindowConfigurationProvider _windowConfigurationProvider;
        /// <summary>
        /// Shared by ShowDialog and ShowBulkDialog and held across the blocking ShowDialog call of
        /// the window.
        /// </summary>
        private readonly object _sync;

        public MultipleFilesInputDialogService(IDispatcherWrapper dispatcherWrapper, IWindowConfigurationProvider windowConfigurationProvider)
        {
            _sync = new object();
            _dispatcherWrapper = dispatcherWrapper;
            _windowConfigurationProvider = windowConfigurationProvider;
        }

        /// <summary>
        /// Returns the chosen pair, or null when the window closes without Submit. The view model
        /// allows submitting with one side only, so either file in the pair may be null.
        /// </summary>
        public FilePairInput ShowDialog(
            IList<IInputFile> files,
            IInputFile? currentOlder = null,
            IInputFile? currentNewer = null,
            bool hideMinorVersionsByDefault = false)
        {
            return _showDialog(files, currentOlder, currentNewer, hideMinorVersionsByDefault);
        }

        /// <summary>
        /// Returns the files the model reports as selected, or null if the dialog ended without
        /// success. A null title is replaced by the add-versions or change-version text depending
        /// on multiSelect.
        /// </summary>
        public virtual IList<IInputFile> ShowBulkDialog(
            IList<IInputFile> files,
            IInputFile? currentFile = null,
            bool hideMinorVersionsByDefault = false,
            bool multiSelect = true,
            string? title = null)
        {
            lock (_sync)
            {
                var model = new FilesFilterDialogViewModel(_windowConfigurationProvider)
                {
                    MultiSelectEnabled = multiSelect,
                    Title = title ?? (multiSelect ? Txt.CompareSelector.FilesFilter_AddVersionsTitle : Txt.CompareSelector.FilesFilter_ChangeVersionTitle),
                };

                return _dispatcherWrapper.Run(() =>
                {
                    var fileCollection = files.Select(CreateDialogItem).ToList();
                    // Only with hiding on does the list go through SetAllVersions; otherwise rows
                    // are added to Sources as they are.
                    if (hideMinorVersionsByDefault)
                    {
                        model.SetAllVersions(fileCollection, hideMinorVersionsByDefault);
                    }
                    else
                    {
                        fileCollection.ForEach(item => model.Sources.Add(item));
                    }

                    // The current file is matched through IndexOfFile, and if a matching row is in
                    // Sources that row starts checked; with no match nothing is checked.
                    if (currentFile != null)
                    {
                        var excluded = SelectExcludeFile(model.Sources, currentFile);
                        if (excluded != null)
                        {
                            excluded.IsChecked = true;
                        }
                    }

                    // Runs after the pre-check, so the current file's checked state is already in
                    // place when it is called.
                    model.SnapshotInitialSelection();
                    var fileDialog = new FilesFilterDialog
                    {
                        DataContext = model
                    };
                    WindowDialogHelper.SetWindowStartupLocation(fileDialog, typeof(CompareSelectorWindow));
                    // ShowDialog blocks until the window closes, so Success and the selection are
                    // read only after the user has finished.
                    fileDialog.ShowDialog();
                    fileDialog.BringToFrontDeferred();

                    if (!model.Success)
                    {
                        return null;
                    }

                    return model.GetSelectedFiles();
                });
            }
        }

        private FilePairInput? _showDialog(IList<IInputFile> files, IInputFile? a, IInputFile? b, bool hideMinorVersionsByDefault)
        {
            lock (_sync)
            {
                var model = new SelectFromMultipleFilesViewModel(_windowConfigurationProvider);
                return _dispatcherWrapper.Run(
                    () =>
                    {
                        var fileCollection = files.Select(CreateDialogItem).ToList();
                        // The current older and newer files are appended if the list lacks them,
                        // so they can still be preselected. With hiding on, an appended minor
                        // version is never the first row and can be filtered out, and then it is
                        // not preselected below.
                        SetFile(fileCollection, a);
                        SetFile(fileCollection, b);
                        if (hideMinorVersionsByDefault)
                        {
                            model.SetAllVersions(fileCollection, hideMinorVersionsByDefault);
                        }
                        else
                        {
                            fileCollection.ForEach(item => model.Sources.Add(item));
                        }

                        // Older is applied before newer. If a and b resolve to the same row,
                        // SelectNewer moves it from older to newer, so only newer remains set.
                        if (a != null)
                        {
                            var fv = SelectExcludeFile(model.Sources, a);
                            if (fv != null)
                            {
                                model.SelectOlder(fv);
                            }
                        }

                        if (b != null)
                        {
                            var fv = SelectExcludeFile(model.Sources, b);
                            if (fv != null)
                            {
                                model.SelectNewer(fv);
                            }
                        }

                        var fileDialog = new SelectFromMultipleFiles
                        {
                            DataContext = model
                        };
                        WindowDialogHelper.SetWindowStartupLocation(fileDialog, typeof(CompareSelectorWindow));
                        fileDialog.ShowDialog();
                        fileDialog.BringToFrontDeferred();

                        // Success is set only by Submit, so closing the window any other way
                        // yields null.
                        return model.Success
                            ? new FilePairInput(
                                model.OlderItem?.InputFile,
                                model.NewerItem?.InputFile)
                            : null;
                    });
            }
        }

        /// <summary>
        /// Appends a row for currentFile only when no existing row matches it under IndexOfFile's
        /// rules; a null file does nothing.
        /// </summary>
        private static void SetFile(List<MultiSelectItem> models, IInputFile? currentFile)
        {
            if (currentFile == null)
            {
                return;
            }

            var inList = SelectExcludeFile(models, currentFile);
            if (inList == null)
            {
                models.Add(CreateDialogItem(currentFile));
            }
        }

        /// <summary>
        /// Returns the first row whose file matches under IndexOfFile, or null. The rows are
        /// materialised once so the index found over their files points at the same row.
        /// </summary>
        private static MultiSelectItem? SelectExcludeFile(IEnumerable<MultiSelectItem> source, IInputFile a)
        {
            var items = source.ToList();
            var index = IndexOfFile(items.Select(x => x.InputFile).ToList(), a);
            if (index >= 0) { return items[index]; }

            return null;
        }

        /// <summary>
        /// Works in two passes. The first looks for an exact match by AreSameFile. Only if none is
        /// found, and the wanted file is a DMS file with no version and a non-empty DocumentId,
        /// does the second pass take the first DMS item with that DocumentId at any version.
        /// Example: searching for document X without a version in [local file, X v2, X v3] finds no
        /// exact match, then returns 1, the v2 entry. Returns -1 when nothing matches.
        /// </summary>
        internal static int IndexOfFile(IReadOnlyList<IInputFile> items, IInputFile file)
        {
            for (var i = 0; i < items.Count; i++)
            {
                if (AreSameFile(items[i], file)) { return i; }
            }

            if (file is not IDmsInputFile { Version: null, DocumentId.Length: > 0 } f)
            {
                return -1;
            }

            for (var i = 0; i < items.Count; i++)
            {
                if (items[i] is IDmsInputFile { DocumentId: var documentId } d && documentId == f.DocumentId)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Two DMS files match only when both DocumentId and Version are equal. In every other
        /// case, including one DMS and one non-DMS file, the resource paths are compared.
        /// </summary>
        private static bool AreSameFile(IInputFile a, IInputFile b)
        {
            if (a is IDmsInputFile fv1 && b is IDmsInputFile fv2)
            {
                return fv1.DocumentId == fv2.DocumentId && fv1.Version == fv2.Version;
            }

            return a.ResourcePath == b.ResourcePath;
        }

        /// <summary>
        /// Blank input gives null. Text that parses with the invariant culture is shown as a short
        /// date and time in the current culture, and a value marked as UTC, such as one with a
        /// trailing Z, is first converted to local time. Text that does not parse is returned
        /// unchanged so the raw value still shows.
        /// </summary>
        private static string? FormatFileModified(string? modified)
        {
            if (string.IsNullOrWhiteSpace(modified))
            {
                return null;
            }

            if (DateTime.TryParse(modified, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var modifiedDt))
            {
                var local = modifiedDt.Kind == DateTimeKind.Utc
                    ? modifiedDt.ToLocalTime()
                    : modifiedDt;

                return local.ToString("g", CultureInfo.CurrentCulture);
            }
            
            return modified;
        }

        /// <summary>
        /// Metadata from the file object takes precedence. Only a local file without that metadata
        /// falls back to the file system's last write time, which is already local time, and such a
        /// file gets no author text.
        /// </summary>
        internal static MultiSelectItem CreateDialogItem(IInputFile file)
        {
            string? modifiedText = null;
            string? authorText = null;

            if (file is IInputFileMetadata metadata)
            {
                modifiedText = FormatFileModified(metadata.ModifiedDateText);
                authorText = metadata.ModifiedByText;
            }
            else if (file is LocalInputFile local)
            {
                try
                {
                    // A missing file makes Exists false and also leaves the text null. Exceptions
                    // other than I/O and access errors, such as one from a malformed path, are not
                    // caught here.
                    var fi = new FileInfo(local.ResourcePath);
                    if (fi.Exists)
                    {
                        var t = fi.LastWriteTime;
                        modifiedText = t.ToString("g", CultureInfo.CurrentCulture);
                    }
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                {
                    // nie można odczytać — dialog zostawia w modifiedText null
                }
            }

            return new MultiSelectItem(file, modifiedText, authorText);
        }
    }
}
