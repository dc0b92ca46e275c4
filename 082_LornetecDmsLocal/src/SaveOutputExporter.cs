/*
 * Saves comparison outputs to local disk, either one file through a save dialog or several files
 * into a folder the user picks. Export first derives a starting folder from the options' directory
 * policy, then branches on the number of targets. Results use true for success and null for a
 * cancelled dialog. False means failure, and only an empty target array reaches it.
 */
using System;
using System.Collections.Generic;
using Lornetec.Culture;
using Lornetec.Dms.InputFile;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Dms.Local
{
    public class SaveOutputExporter : IOutputExporter, ISaveOutputExporter
    {
        private readonly ILocalFileSaver localFileSaver;

        private readonly IFolderPickerDialogService folderPickerDialogService;

        private readonly IPreviousWindowsLocationProvider previousWindowsLocationProvider;

        public SaveOutputExporter(ILocalFileSaver localFileSaver, IFolderPickerDialogService folderPickerDialogService, IPreviousWindowsLocationProvider previousWindowsLocationProvider)
        {
            this.localFileSaver = localFileSaver;
            this.folderPickerDialogService = folderPickerDialogService;
            this.previousWindowsLocationProvider = previousWindowsLocationProvider;
        }

        public string Label => Shared.Save;

        public string RibbonLabel => Shared.Save;

        public ExporterId Id => ExporterId.Save;

        /// <summary>
        /// A new list is built on every read, so changes a caller makes to the returned list are
        /// not seen by later reads.
        /// </summary>
        public IList<string> SupportedExtensions => new List<string> { "pdf", "docx", "xlsx", "pptx" };

        public ExporterResult Export(ExportTarget[] files, ExporterOptions options = null)
        {
            // Stays null when options or their input files are missing, and is then passed
            // unchanged to the dialogs.
            var initialDirectory = default(string);
            if (options != null &&
                options.InputFiles != null)
            {
                initialDirectory = GetInitialDirectory(options.ExportInitialDirectoryPolicy, options.InputFiles.Value);
            }

            switch (files.Length)
            {
                // An empty array breaks out of the switch and reaches the failure result at the
                // end of the method.
                case 0:
                    break;
                case 1:
                {
                    var file = files[0];
                    // The lowercased extension text serves as both the filter and the suffix of
                    // the suggested name. For example, export name Report with an extension that
                    // prints as Pdf gives Report.pdf and filter pdf.
                    var extension = file.Source.Extension.ToString().ToLowerInvariant();
                    var isBackgroundJob = options?.IsBackgroundJob ?? false;

                    // A false return from the saver is treated as the user cancelling. The dialog
                    // title falls back to a fixed default when options or their Title are null.
                    if (!localFileSaver.SaveFile(options?.Title ?? "Save Comparison Output", $"{file.ExportName.WithoutExt}.{extension}", extension, file.Source, initialDirectory, isBackgroundJob))
                    {
                        return new ExporterResult(null, Messages.Exporter_Save_Cancelled);
                    }

                    return new ExporterResult(true, Messages.Exporter_Save_Successful);
                }
                default:
                {
                    // A null path is reported as cancellation. Any other path receives copies of
                    // all targets, with progress passed to OnProgress when one is given.
                    var targetFolderPath = folderPickerDialogService.Show(initialDirectory);

                    if (targetFolderPath != null)
                    {
                        FileSavingHelper.CopyFiles(files, (Lornetec.Utilities.NetStandard.Files.Directory)targetFolderPath, options?.OnProgress);
                        return new ExporterResult(true, Messages.Exporter_Save_Successful);
                    }
                    else
                    {
                        return new ExporterResult(null, Messages.Exporter_Save_Cancelled);
                    }
                }
            }
            return new ExporterResult(false, $"{Label} failed.");
        }

        /// <summary>
        /// Older and Newer use the folder of the original or the modified input, but only when that
        /// input is a LocalInputFile; C:\Docs\a.docx gives C:\Docs. Other input types, and any
        /// policy not listed, fall back to the user's Documents folder. PreviousLocation returns
        /// the provider's value as it stands.
        /// </summary>
        private string GetInitialDirectory(ExportInitialDirectoryPolicy policy, (IInputFile OriginalInputFile, IInputFile ModifiedInputFile) InputFiles)
        {
            switch (policy)
            {
                case ExportInitialDirectoryPolicy.Older:
                    return InputFiles.OriginalInputFile switch
                           {
                               LocalInputFile original => System.IO.Path.GetDirectoryName(original.ResourcePath)
                                            , _ => System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments)
                                            };
                case ExportInitialDirectoryPolicy.Newer:
                    return InputFiles.ModifiedInputFile switch
                           {
                               LocalInputFile modified => System.IO.Path.GetDirectoryName(modified.ResourcePath)
                                            , _ => System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments)
                                            }; ;
                case ExportInitialDirectoryPolicy.PreviousLocation:
                    return previousWindowsLocationProvider.PreviousLocation;
                default:
                    return System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
            }
        }

        public bool SupportsMultiple => true;

        public bool IsIntegrationExporter => false;

        public string ActionLabel => Label;

        public int FilePathMaxCharacterLimit => 255;

        private static int CalculateExtensionLength(string extension)
        {
            if (string.IsNullOrEmpty(extension))
            {
                return 4;
            }

            if (!extension.StartsWith('.'))
            {
                extension = "." + extension;
            }

            return extension.Length;
        }

    }
}
