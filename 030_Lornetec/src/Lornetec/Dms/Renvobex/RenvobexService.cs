/*
 * Runs a document management system's file dialogs through a COM integration object to pick files
 * to open, download them to local paths, and save a local file back into the system. SelectFiles,
 * DownloadFile and SaveAs share one per-instance field, previousLocation, which holds the folder
 * URL of the last file picked, downloaded or saved. SelectFiles uses that folder to start its
 * dialog, and SaveAs uses it when its policy does not choose a folder. Each dialog call starts a
 * window activation task before the blocking Show call and then waits for it for up to two
 * seconds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading.Tasks;
using Lornetec.Dms;
using Lornetec.Dms.InputFile;
using DMSforLegal;
using Lornetec.Utilities.NetFramework.WindowActivation;
using Lornetec.Utilities.NetStandard.Files;
using log4net;

namespace Lornetec.Dms.Renvobex
{
    public class RenvobexService
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(RenvobexService));
        /// <summary>
        /// Holds the folder part of a document URL and stays null until a file has been selected,
        /// downloaded or saved on this instance.
        /// </summary>
        private string previousLocation;

        /// <summary>
        /// Wraps a block from Marshal.AllocHGlobal in an IStream and returns an HRESULT; with
        /// fDeleteOnRelease true, the stream frees the block when it is released.
        /// </summary>
        [DllImport("ole32.dll", EntryPoint = "CreateStreamOnHGlobal")]
        private static extern int CreateStreamOnHGlobalLiteral(IntPtr hGlobal, bool fDeleteOnRelease, out IStream ppstm);


        /// <summary>
        /// Shows a save dialog seeded with the local file path, then uploads that file's bytes to
        /// the location the user picks; nothing is uploaded unless the dialog returns OK.
        /// </summary>
        public void SaveAs(FilePath filePath, ExportInitialDirectoryPolicy? policy, (IInputFile documentOne, IInputFile documentTwo)? optionsInputFiles)
        {
            IDMSIntegration integration = (DMSIntegration)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("6902FA62-6562-42DE-97A4-A88801F1BC2A")));
            IFileDialogSettings settings = integration.MakeFileDialogSettings();

            settings.DialogType = FileDialogType.fdtSaveWithMethod;
            settings.Filter = "All Files (*.*)|*";
            settings.InitialFileName = (string)filePath;

            string initialFolder = null;

            // Older takes its folder from documentOne and Newer from documentTwo; each gives null
            // when the tuple is absent or the input has no URL.
            try
            {
                // A null policy and any policy other than Primary or Secondary reuse
                // previousLocation, which is null until a file has been selected, downloaded or saved.
                initialFolder = policy switch
                {
                    ExportInitialDirectoryPolicy.Older => optionsInputFiles.HasValue ? GetInitialFolderUrl(optionsInputFiles.Value.documentOne) : null,
                    ExportInitialDirectoryPolicy.Newer => optionsInputFiles.HasValue ? GetInitialFolderUrl(optionsInputFiles.Value.documentTwo) : null,
                    _ => previousLocation,
                };
            }
            catch (Exception ex)
            {
                // Any exception while resolving the folder by policy falls back to
                // previousLocation, so the dialog still opens.
                Log.Warn("Error resolving initial folder by policy, falling back to previousLocation", ex);
                initialFolder = previousLocation;
            }

            settings.InitialLocation.FolderURL = initialFolder;
            IFileDialog dialog = integration.MakeFileDialog(settings);

            // Started before Show because Show blocks until the dialog closes, so the activation
            // helper must already be running while the dialog is up.
            Task activationTask = WindowActivationHelper.ActivateDialogAsync("#32770", "Save As", 100, 10, 50);

            IFileDialogResult result = dialog.Show();


            // Wait for activation task to complete (with timeout to avoid hanging if dialog closed quickly)
            try
            {
                // Wait with a TimeSpan returns false on timeout instead of throwing, so only a
                // faulted task reaches the catch.
                activationTask.Wait(TimeSpan.FromSeconds(2));
            }
            catch (Exception ex)
            {
                Log.Debug($"Activation task timeout or error (dialog likely already closed): {ex.Message}");
            }

            // handle file
            if (result.DialogResult == FileDialogResultType.fdtOK)
            {
                // Only the first chosen location is used as the upload target.
                IFileLocation location = result.FileLocations[0];
                Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}\t\t{1}\t\t{2}", location.Name, location.URL, location.SiteURL));

                // The whole file is read into memory and copied to unmanaged memory because the
                // integration takes a COM IStream.
                var bytes = File.ReadAllBytes((string)filePath);
                IntPtr buffer = Marshal.AllocHGlobal(bytes.Length);
                Marshal.Copy(bytes, 0, buffer, bytes.Length);

                CreateStreamOnHGlobalLiteral(buffer, true, out var stream);

                IContentType contentType = null;
                    integration.SaveBinary(stream, location.URL, location.SiteURL, contentType, result.FileSaveMethod, result.CheckInComment, null, ShowPropertiesDialogType.pdsaShow);
                // Updates the shared folder only after SaveBinary returns without throwing.
                previousLocation = GetFolderUrl(location.URL);
            }
        }

        /// <summary>
        /// Only RenvobexFileDescriptor inputs with a URL give a folder; all other inputs give null.
        /// </summary>
        static string GetInitialFolderUrl(IInputFile file)
        {
            // Only a RenvobexFileDescriptor with a non-empty Url yields a folder.
            if (file is RenvobexFileDescriptor renvobex && !string.IsNullOrEmpty(renvobex.Url))
            {
                return GetFolderUrl(renvobex.Url);
            }

            // Not an Renvobex file, or no URL available, just return null to let Renvobex decide
            return null;
        }

        /// <summary>
        /// Opens a multi-select dialog that can list versions, starting in previousLocation, and
        /// turns each chosen location into a descriptor; a cancelled dialog gives an empty
        /// sequence.
        /// </summary>
        public IEnumerable<RenvobexFileDescriptor> SelectFiles()
        {
            IDMSIntegration integration = (DMSIntegration)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("6902FA62-6562-42DE-97A4-A88801F1BC2A")));
            IFileDialogSettings settings = integration.MakeFileDialogSettings();


            settings.DialogType = FileDialogType.fdtOpenWithVersions;
            settings.MultiSelect = true;
            settings.InitialLocation.FolderURL = previousLocation;
            settings.Filter = "All Files (*.*)|*|PDF files (*.pdf)|*.pdf|Word files (*.docx)|*.docx";

            IFileDialog dialog = integration.MakeFileDialog(settings);

            Task activationTask = WindowActivationHelper.ActivateDialogAsync("#32770", "Open", 100, 10, 50);

            IFileDialogResult result = dialog.Show();


            // Wait for activation task to complete (with timeout to avoid hanging if dialog closed quickly)
            try
            {
                activationTask.Wait(TimeSpan.FromSeconds(2));
            }
            catch (Exception ex)
            {
                Log.Debug($"Activation task timeout or error (dialog likely already closed): {ex.Message}");
            }

            // OfType drops any entry that is not an IFileLocation before conversion.
            var files = result.FileLocations.OfType<IFileLocation>().Select(RenvobexFileDescriptor.From).ToList();

            if (files.Any())
            {
                // The folder of the last file in the list becomes the next starting folder.
                previousLocation = files.Last().Url;
                previousLocation = GetFolderUrl(previousLocation); 
            }

            // if all files are versions of the same document (same URL), sort by version
            if (files.Select(d => d.Url).Distinct().Count() == 1)
            {
                // Reached when every selected entry shares one URL, so they are treated as
                // versions of a single document and ordered by version; an empty list has zero
                // distinct URLs and is returned as is.
                return files.OrderBy(d => d.Version, new DottedVersionComparer());
            }
            return files;
        }

        /// <summary>
        /// Cuts at the last slash, so "a/b/report.pdf" gives "a/b" and "a/b/" gives "a/b"; a value
        /// with no slash comes back unchanged.
        /// </summary>
        private static string GetFolderUrl(string filePath)
        {
            var url = filePath;
            var lastIndex = url.LastIndexOf('/');
            if (lastIndex > -1)
            {
                return url.Substring(0, lastIndex);
            }
            return filePath;
        }

        /// <summary>
        /// Returns true only if SaveTo reports success and the target file exists with a length
        /// above zero; every exception is logged and gives false.
        /// </summary>
        public bool DownloadFile(RenvobexFileDescriptor inputFile, FilePath tempFileFilePath)
        {
            try
            {
                IDMSIntegration integration = (DMSIntegration)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("6902FA62-6562-42DE-97A4-A88801F1BC2A")));
                IFileLocation location = integration.MakeFileLocation(inputFile.Url, inputFile.SiteUrl);
                // Set before the download, so the folder is remembered even when the download
                // fails.
                previousLocation = GetFolderUrl(inputFile.Url);

                // A location without a version is replaced by its latest version; if that lookup
                // returns null or throws, the original location is kept.
                if (string.IsNullOrEmpty(location.Version))
                {
                    try
                    {
                        var last = location.MakeLastVersionFileLocation();
                        if (last != null)
                        {
                            location = last;
                        }
                        else
                        {
                            Log.Warn($"Renvobex returned no last version for url='{inputFile.Url}'");
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Warn($"Renvobex failed to resolve last version for url='{inputFile.Url}'", ex);
                    }
                }

                var savedStream = location.SaveTo((string)tempFileFilePath);

                var outInfo = new FileInfo(tempFileFilePath.ToString());
                if (!savedStream || !outInfo.Exists || outInfo.Length == 0)
                {
                    // Each diagnostic value is read through SafeGet, so a failing COM property
                    // cannot throw from inside the error log.
                    Log.Error($"Renvobex download failed (saved={savedStream}, exists={outInfo.Exists}, " +
                                      $"resolvedVersion='{SafeGet(() => location.Version)}', " +
                                      $"isConfigured={SafeGet(() => integration.IsConfigured ? "true" : "false")}, " +
                                      $"objectIdentifier='{SafeGet(() => location.ObjectIdentifier)}', " +
                                      $"versionCount={SafeGet(() => location.Versions.Count.ToString(CultureInfo.InvariantCulture))}) " +
                                      $"for url='{inputFile.Url}'");
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Error("Something went wrong while trying to download a file.", ex);
            }
            return false;
        }

        /// <summary>
        /// Returns an empty string when the read gives null and "?" when it throws.
        /// </summary>
        static string SafeGet(Func<string> read)
        {
            try { return read() ?? ""; } catch { return "?"; }
        }

        public async Task<IInputFile> ResolveSharepointUrl(string part)
        {
            // Completes with null for any input.
            return null;
        }

        public async Task<IInputFile> ResolveFromListUrlAndItemId(string listUrl, string listItemId)
        {
            // Completes with null for any list URL and item id.
            return null;
        }
    }

}
