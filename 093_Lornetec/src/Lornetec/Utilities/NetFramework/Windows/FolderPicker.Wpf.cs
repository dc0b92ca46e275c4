using System;
using System.Windows;
using System.Windows.Interop;

namespace Lornetec.Utilities.NetFramework.Windows
{
    public partial class FolderPicker
    {
        /// <summary>
        /// Shows the dialog modal to a WPF window; a null window shows it without owner.
        /// </summary>
        public bool? ShowDialog(Window owner)
        {
            return ShowDialog(owner == null ? IntPtr.Zero : new WindowInteropHelper(owner).Handle);
        }
    }
}
