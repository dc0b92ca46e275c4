using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Lornetec.Utilities.NetFramework.Windows
{
    /// <summary>
    /// The Windows folder selection dialog (the common item dialog in pick-folders mode). Set
    /// <see cref="InputPath"/> to start in a folder; after a confirmed dialog <see cref="ResultPath"/>
    /// holds the chosen folder.
    /// </summary>
    public partial class FolderPicker
    {
        private const int ERROR_CANCELLED = unchecked((int)0x800704C7);

        /// <summary>
        /// Folder the dialog opens in; ignored when it does not exist.
        /// </summary>
        public string InputPath { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// Text of the confirm button; the dialog's own text when null.
        /// </summary>
        public string OkButtonLabel { get; set; }

        /// <summary>
        /// The chosen folder; null until a dialog has been confirmed.
        /// </summary>
        public string ResultPath { get; private set; }

        /// <summary>
        /// Shows the dialog modal to <paramref name="owner"/> (no owner when zero). true when a
        /// folder was chosen, false when the dialog was cancelled.
        /// </summary>
        public bool? ShowDialog(IntPtr owner = default)
        {
            var dialog = (IFileOpenDialog)new FileOpenDialogRcw();
            try
            {
                dialog.GetOptions(out var options);
                dialog.SetOptions(options | FOS.FOS_PICKFOLDERS | FOS.FOS_FORCEFILESYSTEM | FOS.FOS_NOVALIDATE);

                if (!string.IsNullOrEmpty(InputPath) && Directory.Exists(InputPath)
                    && SHCreateItemFromParsingName(InputPath, IntPtr.Zero, typeof(IShellItem).GUID, out var folder) == 0)
                {
                    dialog.SetFolder(folder);
                }

                if (Title != null)
                {
                    dialog.SetTitle(Title);
                }

                if (OkButtonLabel != null)
                {
                    dialog.SetOkButtonLabel(OkButtonLabel);
                }

                int hr = dialog.Show(owner);
                if (hr == ERROR_CANCELLED)
                {
                    return false;
                }

                Marshal.ThrowExceptionForHR(hr);

                dialog.GetResult(out var item);
                item.GetDisplayName(SIGDN.SIGDN_FILESYSPATH, out var path);
                ResultPath = path;
                return true;
            }
            finally
            {
                Marshal.ReleaseComObject(dialog);
            }
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode, PreserveSig = true)]
        private static extern int SHCreateItemFromParsingName(
            [MarshalAs(UnmanagedType.LPWStr)] string path,
            IntPtr bindContext,
            [MarshalAs(UnmanagedType.LPStruct)] Guid interfaceId,
            out IShellItem item);

        [ComImport]
        [Guid("DC1C5A9C-E88A-4dde-A5A1-60F82A20AEF7")]
        private class FileOpenDialogRcw
        {
        }

        [Flags]
        private enum FOS : uint
        {
            FOS_PICKFOLDERS = 0x00000020,
            FOS_FORCEFILESYSTEM = 0x00000040,
            FOS_NOVALIDATE = 0x00000100
        }

        private enum SIGDN : uint
        {
            SIGDN_FILESYSPATH = 0x80058000
        }

        [ComImport]
        [Guid("43826D1E-E718-42EE-BC55-A1E261C37BFE")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IShellItem
        {
            void BindToHandler(IntPtr bindContext, [MarshalAs(UnmanagedType.LPStruct)] Guid handler, [MarshalAs(UnmanagedType.LPStruct)] Guid interfaceId, out IntPtr result);

            void GetParent(out IShellItem parent);

            void GetDisplayName(SIGDN name, [MarshalAs(UnmanagedType.LPWStr)] out string displayName);

            void GetAttributes(uint mask, out uint attributes);

            void Compare(IShellItem other, uint hint, out int order);
        }

        /// <summary>
        /// IFileOpenDialog with the IModalWindow and IFileDialog methods before its own, in vtable
        /// order; only the methods used here have real signatures.
        /// </summary>
        [ComImport]
        [Guid("d57c7288-d4ad-4768-be02-9d969532d960")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IFileOpenDialog
        {
            [PreserveSig]
            int Show(IntPtr owner);

            void SetFileTypes(uint count, IntPtr filterSpec);

            void SetFileTypeIndex(uint index);

            void GetFileTypeIndex(out uint index);

            void Advise(IntPtr events, out uint cookie);

            void Unadvise(uint cookie);

            void SetOptions(FOS options);

            void GetOptions(out FOS options);

            void SetDefaultFolder(IShellItem folder);

            void SetFolder(IShellItem folder);

            void GetFolder(out IShellItem folder);

            void GetCurrentSelection(out IShellItem item);

            void SetFileName([MarshalAs(UnmanagedType.LPWStr)] string name);

            void GetFileName([MarshalAs(UnmanagedType.LPWStr)] out string name);

            void SetTitle([MarshalAs(UnmanagedType.LPWStr)] string title);

            void SetOkButtonLabel([MarshalAs(UnmanagedType.LPWStr)] string text);

            void SetFileNameLabel([MarshalAs(UnmanagedType.LPWStr)] string label);

            void GetResult(out IShellItem item);
        }
    }
}
