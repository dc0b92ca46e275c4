/*
 * Packs the application's log files and a snapshot of the serialized settings into one zip file
 * for troubleshooting. ZipLogs gathers the log files that exist in the app-data and add-in folders
 * and tries to add a temporary settings file; if that fails it logs a warning and continues. It
 * then adds the Windows service logs under new archive names and hands everything to ZipFiles.
 * ZipFiles builds the whole archive in memory, logs and skips any entry that fails, and writes the
 * result to savePath, overwriting any existing file. The temporary settings file is disposed after
 * zipping.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using log4net;
using Lornetec.CompareTool.SettingsUi.TroubleshootingSettings;
using Lornetec.Settings;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using Directory = Lornetec.Utilities.NetStandard.Files.Directory;

namespace Lornetec.CompareTool.SettingsUi
{
    public class FilesZipper
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(FilesZipper));

        /// <summary>
        /// Every expected name is listed; ZipLogs filters out files that do not exist, so a missing
        /// log is simply left out.
        /// </summary>
        private static readonly string[] mainLogFiles = { "app.log", "compare.log", "perf.log", "telemetry.log", "viewer.log", "service.log" };

        private static readonly string[] vstoLogFiles = { "excelAddIn.log" };

        /// <summary>
        /// Each source name is paired with its name inside the archive, so this "service.log" does
        /// not share an entry name with the app-data "service.log".
        /// </summary>
        private static readonly (string PathName, string ExportName)[] windowsServiceAndPerfLogFilesToZip =
        {
            ("service.log", "windows-service.log"),
            ("service.log.1", "windows-service.1.log")
        };

        private readonly SettingsSerializer _settingsSerializer;

        public FilesZipper(SettingsSerializer settingsSerializer)
        {
            _settingsSerializer = settingsSerializer;
        }

        public void ZipLogs(string savePath)
        {
            Directory appDataDirectory = (Directory)ProductDirectories.ElraVanLocalAppData.Child("elravan");
            IEnumerable<FilePath> appDataPaths = mainLogFiles.Select(name => appDataDirectory / name);
            Directory vstoAppDataDirectory = (Directory)ProductDirectories.LornetecVstoAppData;
            IEnumerable<FilePath> vstoAppDataPaths = vstoLogFiles.Select(name => vstoAppDataDirectory / name);
            IEnumerable<FilePath> filePaths = appDataPaths.Concat(vstoAppDataPaths);
            filePaths = filePaths.Where(path => path.Exists);
            var filePathsList = filePaths.ToList();
            // Declared outside the try block so it can be disposed after zipping; it stays null if
            // creation throws.
            DisposableTempFile? serializedSettings = null;
            try
            {
                serializedSettings = _settingsSerializer.CreateSerializedSettings().AsDisposable();
                if (serializedSettings is not null && serializedSettings.FilePath is {} serializedSettingsFilePath && serializedSettingsFilePath.Exists)
                {
                    filePathsList.Add(serializedSettings.FilePath);
                }
            }
            catch (Exception exception)
            {
                // A settings failure is logged and does not stop the logs from being zipped.
                Logger.Warn("Problem with packing serialized settings.", exception);
            }

            var exportTargets = filePathsList.Select(f => new ExportTarget(f, f.Name)).ToList();
            
            Directory winServiceLogDirectory = (Directory)ProductDirectories.WindowsServiceLogs;
            foreach (var (pathName, exportName) in windowsServiceAndPerfLogFilesToZip)
            {
                FilePath currentLogPath = winServiceLogDirectory / pathName;
                if (!currentLogPath.Exists)
                    continue;
                exportTargets.Add(new ExportTarget(currentLogPath, FileName.Parse(exportName)));
            }
            ZipFiles(exportTargets, savePath);
            // Disposed only after ZipFiles has read the temporary file into the archive.
            serializedSettings?.Dispose();
        }

        public void ZipFiles(IEnumerable<ExportTarget> filePaths, string savePath)
        {
            using MemoryStream memoryStream = new MemoryStream();
            // leaveOpen is true so the memory stream is still usable after the archive is
            // disposed, which writes the archive's central directory.
            using (ZipArchive zip = new ZipArchive(memoryStream, ZipArchiveMode.Create, true))
            {
                foreach (var path in UniqueFileNameResolver.ResolveExportTargets(filePaths))
                {
                    try
                    {
                        using Stream entryStream = zip.CreateEntry(path.ExportName.ToString()).Open();
                        using FileStream fileStream = File.Open(path.Source, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                        fileStream.CopyTo(entryStream);
                    }
                    catch (Exception exception)
                    {
                        // The entry is created before the source is opened, so a source that
                        // cannot be opened leaves an empty entry behind.
                        Logger.Warn($"Problem with packing {path}.", exception);
                    }
                }
            }

            // Rewinds the buffer so the complete archive is copied from its start; FileMode.Create
            // truncates any existing file at savePath.
            memoryStream.Seek(0, SeekOrigin.Begin);
            using FileStream logZip = new FileStream(savePath, FileMode.Create, FileAccess.Write, FileShare.None);
            memoryStream.CopyTo(logZip);
        }
    }
}
