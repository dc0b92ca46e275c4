using System.Collections.Generic;

namespace Lornetec.Utilities.NetFramework
{
    /// <summary>
    /// Tells which file extensions the application currently accepts; file dialogs and the file
    /// manager filter on this list.
    /// </summary>
    public interface IExtensionProvider
    {
        IEnumerable<string> SupportedExtensions();
    }
}
