using System;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Dms.InputFile;

public interface IDmsInputFile : IInputFile, IEquatable<IInputFile>
{
    string DocumentId { get; }
    string DocumentScope { get; }
    /// <summary>
    /// Four-part version; DisplayVersion is the form shown to users.
    /// </summary>
    string Version { get; } // four-part version number
    /// <summary>
    /// Used in autoupdate exporter URLs, so its format must stay stable.
    /// </summary>
    string MajorVersion { get; } // used in autoupdate exporter urls
    string DisplayVersion { get; }
    string DmsLink { get; }
}
