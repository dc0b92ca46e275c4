/*
 * Read-only settings that the file manager reads; Locale has a default implementation that returns
 * null.
 */
using System.Collections.Generic;


namespace Lornetec.FileManager {
    public interface IFileManagerConfigProvider {
        bool HideMinorVersionsByDefault {get;}
        IReadOnlyCollection<string> SupportedInputExtensions {get;}
        ELocale? Locale {get => default;}
    }
}
