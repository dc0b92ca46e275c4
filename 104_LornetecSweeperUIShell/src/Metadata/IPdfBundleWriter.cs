/*
 * Declares an internal writer that takes export targets, a save path, an output name, options and
 * a password resolver, and returns issue items.
 */
using System.Collections.Generic;
using Lornetec.Sweeper.Engine;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Sweeper.UI.Shell.Metadata
{
    internal interface IPdfBundleWriter
    {
        /// <summary>
        /// onProgress defaults to null, so callers may leave it out.
        /// </summary>
        IReadOnlyList<IssueItem> Write(IReadOnlyList<ExportTarget> targets, string savePath, FileName outputName, BundleOptions options, IPasswordResolver passwords, System.Action<int, int> onProgress = null);
    }
}
