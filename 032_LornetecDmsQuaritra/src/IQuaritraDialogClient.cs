using System.IO.Pipes;
using System.Runtime.Versioning;
using System.Security.Principal;
using Autofac;
using log4net;
using Newtonsoft.Json;

namespace Lornetec.Dms.Quaritra
{
    /// <summary>
    /// Propose a new location to Renvobex 365 by the given file name and file path. The end-user can accept the proposal as is, or modify it according to their needs. Renvobex 365 will return either a completed location for the file or an indication that the end-user has chosen to cancel the operation.
    /// </summary>
    public interface IQuaritraDialogClient
    {
        /// <summary>
        /// Displays a file selection dialog window. The end-user can select a file from a storage location by presenting them with a browser-like file selection view.
        /// </summary>
        QuaritraDialogResult Open();

        /// <summary>
        /// Displays a save dialog window to save the given file.
        /// </summary>
        QuaritraDialogResult Save(string filePath, string fileName);
    }
}
