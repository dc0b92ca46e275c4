// Stand-in for the DMSforLegal integration class (the Renvobex integration library is not served). It
// works on a local folder: see FileLocation.cs. The file dialog shows no window: an open dialog picks the
// files in its initial folder (the first only without multi-select), a save dialog targets its initial
// file name in its initial folder, as a new version when that file exists and a new document otherwise.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace DMSforLegal
{
    public class DMSIntegration : IDMSIntegration
    {
        public bool IsConfigured => true;

        public IFileDialogSettings MakeFileDialogSettings() => new FileDialogSettings();

        public IFileDialog MakeFileDialog(IFileDialogSettings aSettings) => new FileDialog(aSettings);

        public IFileLocation MakeFileLocation(string aURL, string aSiteURL) => new FileLocation(aURL, aSiteURL, string.Empty);

        public void SaveBinary(IStream aStream, string aURL, string aSiteURL, IContentType aContentType, FileSaveMethod aSaveMethod,
            string aCheckInComment, object aProperties, ShowPropertiesDialogType aShowPropertiesDialog)
        {
            if (aSaveMethod == FileSaveMethod.fsmNewDocument && File.Exists(aURL))
                throw new IOException($"A document already exists at {aURL}.");
            FileLocation.SaveNewVersion(aURL, ReadAll(aStream), aCheckInComment);
        }

        private static byte[] ReadAll(IStream stream)
        {
            using var content = new MemoryStream();
            var buffer = new byte[81920];
            IntPtr read = Marshal.AllocHGlobal(sizeof(int));
            try
            {
                while (true)
                {
                    stream.Read(buffer, buffer.Length, read);
                    int count = Marshal.ReadInt32(read);
                    if (count <= 0) break;
                    content.Write(buffer, 0, count);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(read);
            }
            return content.ToArray();
        }

        private sealed class FolderLocation : IFolderLocation
        {
            public string FolderURL { get; set; }
        }

        private sealed class FileDialogSettings : IFileDialogSettings
        {
            public FileDialogType DialogType { get; set; }
            public string Filter { get; set; }
            public string InitialFileName { get; set; }
            public bool MultiSelect { get; set; }
            public IFolderLocation InitialLocation { get; } = new FolderLocation();
        }

        private sealed class FileDialogResult : IFileDialogResult
        {
            public FileDialogResultType DialogResult { get; init; }
            public IFileLocations FileLocations { get; init; }
            public FileSaveMethod FileSaveMethod { get; init; }
            public string CheckInComment { get; init; } = string.Empty;
        }

        private sealed class FileDialog(IFileDialogSettings settings) : IFileDialog
        {
            public IFileDialogResult Show()
            {
                string folder = settings.InitialLocation.FolderURL;
                if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                    return new FileDialogResult { DialogResult = FileDialogResultType.fdtCancel, FileLocations = new FileLocations(Array.Empty<IFileLocation>()) };

                if (settings.DialogType == FileDialogType.fdtSaveWithMethod)
                {
                    string target = Path.Combine(folder, Path.GetFileName(settings.InitialFileName ?? "document"));
                    return new FileDialogResult
                    {
                        DialogResult = FileDialogResultType.fdtOK,
                        FileLocations = new FileLocations(new IFileLocation[] { new FileLocation(target, folder, string.Empty) }),
                        FileSaveMethod = File.Exists(target) ? FileSaveMethod.fsmNewVersion : FileSaveMethod.fsmNewDocument,
                    };
                }

                var picked = Directory.EnumerateFiles(folder).OrderBy(f => f, StringComparer.Ordinal)
                    .Select(f => (IFileLocation)new FileLocation(f, folder, string.Empty))
                    .Take(settings.MultiSelect ? int.MaxValue : 1)
                    .ToList();
                return new FileDialogResult
                {
                    DialogResult = picked.Count > 0 ? FileDialogResultType.fdtOK : FileDialogResultType.fdtCancel,
                    FileLocations = new FileLocations(picked),
                };
            }
        }
    }
}
