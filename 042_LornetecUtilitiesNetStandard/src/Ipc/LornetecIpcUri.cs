using System;
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Utilities.NetStandard.Ipc;

/// <summary>
/// Builds the lornetec:// messages the desktop application accepts from add-ins and other
/// processes. Every value is escaped with <see cref="Uri.EscapeDataString"/>; the desktop parser
/// reads the host as the request kind and the query as its parameters.
/// </summary>
public static class LornetecIpcUri
{
    private const string Scheme = "lornetec://";

    /// <summary>Puts one file on the given side of a comparison; the other side stays empty.</summary>
    public static Uri ComparePair(string filePath, ComparePairSide side, string source) =>
        Build("compare", (side == ComparePairSide.Left ? "old" : "new", filePath), ("source", source));

    /// <summary>Compares versions of <paramref name="filePath"/>; <paramref name="mode"/> names the version mode.</summary>
    public static Uri CompareVersions(string filePath, string mode, string source) =>
        Build("compareversions", ("file", filePath), ("mode", mode), ("source", source));

    /// <summary>Opens <paramref name="files"/> for comparison, running it straight away when <paramref name="run"/> is set.</summary>
    public static Uri CompareFiles(IEnumerable<string> files, string source, bool run = false) =>
        Build("compare", Files(files).Append(("source", source)).Concat(Run(run)).ToArray());

    /// <summary>Hands <paramref name="files"/> to the one-click comparison.</summary>
    public static Uri OneClickFiles(IEnumerable<string> files, string source) =>
        Build("oneclick", Files(files).Append(("source", source)).ToArray());

    /// <summary>Opens a text file, written by an add-in from a text selection, in the desktop application.</summary>
    public static Uri PreviewTextFile(string filePath) =>
        Build("compare", ("files", filePath));

    private static IEnumerable<(string, string?)> Files(IEnumerable<string> files) =>
        files.Select(file => ("files", (string?)file));

    private static IEnumerable<(string, string?)> Run(bool run) =>
        run ? new[] { ("run", "true") } : Array.Empty<(string, string?)>();

    private static Uri Build(string kind, params (string Name, string? Value)[] parameters)
    {
        // Parameters without a value, such as a missing source, are left out.
        var query = string.Join("&", parameters
            .Where(parameter => parameter.Value is not null)
            .Select(parameter => parameter.Name + "=" + Uri.EscapeDataString(parameter.Value!)));
        return new Uri(Scheme + kind + "?" + query);
    }
}
