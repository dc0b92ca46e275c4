/*
 * Declares a contract that takes a read-only list of CleanedExport values to announce.
 */
using System.Collections.Generic;

namespace Lornetec.Sweeper.UI.Shell.Platform
{
    public interface IDesktopExportAnnouncer
    {
        void Announce(IReadOnlyList<CleanedExport> exports);
    }
}
