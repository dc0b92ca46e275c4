using System.Collections.Generic;
using System.Linq;
using Lornetec.FileManager;
using Lornetec.Sweeper.Engine;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Sweeper.UI.Shell.Dms;

/// <summary>
/// Supplies the file manager's accepted-extension allow-list from the Sweeper
/// <c>SupportedFormats</c> list. <c>HideMinorVersionsByDefault</c> stays off.
/// </summary>
internal sealed class ShellFileManagerConfigProvider : IFileManagerConfigProvider
{
    /// <summary>
    /// Computed once in the constructor and shared by every caller. The values are lowercased to
    /// match the Renvobex 365 extension list.
    /// </summary>
    private readonly IReadOnlyCollection<string> supportedInputExtensions;

    public bool HideMinorVersionsByDefault => false;

    public IReadOnlyCollection<string> SupportedInputExtensions => supportedInputExtensions;

    public ShellFileManagerConfigProvider()
    {
        // The array holds one entry per SupportedFormats value, in that order. An empty format
        // list gives an empty allow-list.
        this.supportedInputExtensions = SupportedFormats.All
            .Select(ext => ext.ToLowerInvariantString())
            .ToArray();
    }
}
