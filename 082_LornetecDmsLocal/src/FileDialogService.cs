/*
 * Lets the user pick one or more files in a multi-select open dialog filtered to the extensions
 * the extension provider supports, then turns each chosen path into a LocalFile. Every path goes
 * through LoadFilePath, which rejects an unsupported path with an info message. For an accepted
 * path, LoadFilePath points the shared LastFileLocationProvider at its directory, so the next
 * dialog opens there. Exceptions in either method go to ExceptionsPubSub and yield a (false, null)
 * result instead of propagating.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Lornetec.Culture;
using Lornetec.Dms;
using Lornetec.ExceptionHandling;
using Lornetec.Utilities.NetFramework;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Dms.Local;

public class FileDialogService
{
    private readonly IDialogService _dialogService;
    private readonly IExtensionProvider _extensionProvider;

    public FileDialogService(IDialogService dialogService, IExtensionProvider extensionProvider)
    {
        _dialogService = dialogService;
        _extensionProvider = extensionProvider;
    }

    public (bool Success, System.Collections.Generic.IEnumerable<LocalFile>? Files) OpenDialog(string dialogTitle = "Open")
    {
        try
        {
            var initialDirectory = LastFileLocationProvider.LastFileLocation;
            var dialogFilter = GetDialogFilter();

            using var dialog = new OpenFileDialog
            {
                Title = dialogTitle,
                InitialDirectory = initialDirectory,
                Filter = dialogFilter,
                Multiselect = true,
            };

            if (dialog.ShowDialog() == DialogResult.OK)
            {
                // The query is deferred, so LoadFilePath, with its info messages and location
                // updates, runs only when the caller enumerates the result, after this try block
                // has returned; the Url flag drops rejected paths.
                var files = dialog.FileNames
                    .Select(LoadFilePath)
                    .Where(x => x.Url)
                    .Select(x => x.File)!;

                return (true, files);
            }

        }
        catch (Exception ex)
        {
            ExceptionsPubSub.Instance.RequestHandling(ex);
        }

        return (false, null);
    }

    private string GetDialogFilter()
    {
        var supportedExtensions = _extensionProvider.SupportedExtensions();
        // Example: supported extensions pdf and docx give "*.pdf;*.docx", so the dialog shows a
        // single filter entry labelled with the compatible-files text.
        var extensionFilter = string.Join(";", supportedExtensions.Select(ext => "*." + ext));

        return Messages.DialogFilter_CompatibleFiles + "|" + extensionFilter;
    }
    public (bool Url, LocalFile? File) LoadFilePath(string path)
    {
        try
        {
            if (IsSupported(path))
            {
                // Stores a lambda rather than a string, so LastFileLocation recomputes this path's
                // directory on every read; a path with no directory part yields an empty string.
                LastFileLocationProvider.UpdateLocation(() => Path.GetDirectoryName(path) ?? string.Empty);

                var file = new LocalFile((FilePath)path);

                return (true, file);
            }
        }
        catch (Exception exc)
        {
            ExceptionsPubSub.Instance.RequestHandling(exc);
        }

        return (false, null);
    }

    private bool IsSupported(string filePath)
    {
        if (_extensionProvider.SupportedExtensions().Contains(PathExtensions.GetExtension(filePath)))
        {
            return true;
        }

        _dialogService.Info(UserMessageForUnsupportedFile(filePath), GetType());

        return false;
    }

    /// <summary>
    /// A path naming an existing directory gets the folder message; any other path gets the
    /// unsupported-type message with only its file name, e.g. C:\docs\a.xyz gives a.xyz.
    /// </summary>
    public static string UserMessageForUnsupportedFile(string filePath) =>
        System.IO.Directory.Exists(filePath)
            ? Messages.Error_CannotCompareFolders
            : string.Format(CultureInfo.CurrentCulture, Messages.Error_UnsupportedFileType_Format, Path.GetFileName(filePath));
}
