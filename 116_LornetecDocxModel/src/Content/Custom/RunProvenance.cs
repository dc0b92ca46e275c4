/*
 * Reads, writes and merges a list of run ids kept as one space-separated attribute on a run
 * element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content.Custom
{
    public static class RunProvenance
    {
        public static IReadOnlyList<string> Read(IReadOnlyXElement run)
        {
            var value = run.Attribute(DR.runIds)?.Value;
            // If the attribute is missing the result is an empty list. Repeated spaces produce no
            // empty ids, so "a  b" gives ["a", "b"].
            return value == null ? Array.Empty<string>() : value.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        }

        public static void Write(XElement run, IReadOnlyList<string> runIds)
        {
            // An empty list leaves the run untouched, so any attribute that is already there
            // stays.
            if (runIds.Count > 0)
                run.SetAttributeValue(DR.runIds, string.Join(" ", runIds));
        }

        /// <summary>
        /// Ids that come from several pieces appear only once. For example, ["a","b"] and ["b","c"]
        /// give three ids.
        /// </summary>
        public static IReadOnlyList<string> Concat(IEnumerable<IRunProvenance> pieces) =>
            pieces.SelectMany(p => p.RunIds).Distinct().ToArray();
    }
}
