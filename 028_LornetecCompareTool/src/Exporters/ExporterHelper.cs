/*
 * Copies each export target with its ExportName trimmed to a character limit, keeping its other
 * values through a with expression. The IEnumerable overload snapshots its input into an array.
 * The array overload yields lazily, so callers enumerate it, for example with ToList.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Dms;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.Exporters
{
    public static class ExporterHelper
    {
        public static IEnumerable<ExportTarget> EnsureFileNames(
            this IEnumerable<ExportTarget> files,
            int maxCharLimit)
            => EnsureFileNames(files.ToArray(), maxCharLimit);
        
        public static IEnumerable<ExportTarget> EnsureFileNames(
            this ExportTarget[] files,
            int maxCharLimit)
        {
            foreach (ExportTarget file in files)
            {
                FileName trimmedOriginalExportName = file.ExportName.TrimToLength(maxCharLimit);
                yield return file with {ExportName = trimmedOriginalExportName};
            }
        }
    }
}
