/*
 * Converts command-line arguments into ManyFileLauncherParams, and FromArgs returns null for a
 * null array. When args.AnyIn(KnownParams) is false, the arguments are read as bare file paths,
 * taken in order and then placed left or right by FileNameToParamHeuristic. Otherwise they are
 * read as switch/value pairs that set the old path, the new path and an optional output action.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lornetec.CompareRunner;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.SettingsUi.QuickCompareSettings;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.CompareTool.BackgroundWorker;

public class ComparisonLauncherParamsBuilder
{
    public static IEnumerable<string> KnownParams
    {
        get
        {
            return new[]
            {
                "old", "new", "-old", "-new", "--old", "--new", "original", "modified", "-original", "-modified",
                "--original", "--modified", "output", "-output", "--output"
            };
        }
    }

    public ManyFileLauncherParams FromArgs(string[] args)
    {
        if (args == null)
            return null;

        if (!args.AnyIn(KnownParams))
            return BuildFromFileArgs(args);

        return BuildFromParametrizedArgs(args);
    }

    private ManyFileLauncherParams BuildFromFileArgs(string[] args)
    {
        string? path1 = null;
        string? path2 = null;
        foreach (var blob in args)
        {
            if (string.IsNullOrWhiteSpace(blob))
            {
                continue;
            }

            // An unsupported argument yields null, which leaves path1 empty so a later argument
            // can still take the first slot. Once both slots hold paths, any further arguments are
            // ignored.
            var path = GetFilePath(blob);
            if (string.IsNullOrWhiteSpace(path1))
            {
                path1 = path;
            }
            else if (string.IsNullOrWhiteSpace(path2))
            {
                path2 = path;
            }
        }

        var fileNameHeuristic = new FileNameToParamHeuristic();
        (path1, path2) = fileNameHeuristic.UseFileNameHeuristic([path1, path2]);

        return new ManyFileLauncherParams(new string?[] { path1, path2 }, null);
    }

    private static string? GetFilePath(string? arg)
    {
        if (string.IsNullOrWhiteSpace(arg))
        {
            return null;
        }

        if (arg.StartsWithMatchingCase("lornetec://"))
        {
            var uri = new Uri(arg);
            if (File.Exists(uri.LocalPath) && Path.GetFileName(uri.LocalPath).IsSupportedDocument())
            {
                return uri.LocalPath;
            }
        }
        else
        {
            if (arg.IsSupportedDocument())
            {
                return arg;
            }
        }

        return null;
    }

    private ManyFileLauncherParams BuildFromParametrizedArgs(string[] args)
    {
        string? filePath1 = null;
        string? filePath2 = null;
        CompareAction? compareAction = null;
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "old":
                case "-old":
                case "--old":
                case "-original":
                case "--original":
                case "original":
                    // A switch takes the next argument as its value only when one exists and it
                    // does not start with a hyphen; otherwise the switch is skipped and the next
                    // argument is examined as usual. For example, ["--old", "a.docx", "--new",
                    // "-x"] sets only the old path. A repeated switch overwrites the earlier
                    // value.
                    if (!NextHasNoHyphen(args, i))
                        continue;
                    filePath1 = args[++i];
                    break;
                case "new":
                case "-new":
                case "-modified":
                case "--modified":
                case "modified":
                // "--new" pairs with "--old" above; both are listed in KnownParams.
                case "--new":
                    if (!NextHasNoHyphen(args, i))
                        continue;
                    filePath2 = args[++i];
                    break;
                case "--output":
                case "output":
                case "-output":
                    if (!NextIsComparisonOutput(args, i))
                        continue;
                    compareAction = CompareAction.FromDescriptorString(args[++i]);
                    break;
            }
        }

        // A bare "run" argument requests a comparison with a null action descriptor, but only when
        // no valid output switch has already set one.
        if (compareAction == null)
        {
            if(args.Any(x => x == "run"))
                compareAction = new CompareAction(null);
        }

        return new ManyFileLauncherParams(
            new[]
            {
                filePath1, filePath2
            }.AsImmutableList(),
            compareAction, false);
    }

    private bool NextHasNoHyphen(string[] args, int i)
    {
        if (i + 1 >= args.Length)
            return false;

        return !args[i + 1].StartsWith("-");
    }

    /// <summary>
    /// Accepts the value only if it parses, ignoring case, as a ComparisonOutputDto that maps to
    /// InNewWindow or InOriginalWindow. Any other output is rejected and the switch is skipped.
    /// </summary>
    private static bool NextIsComparisonOutput(string[] args, int i)
    {
        if (i + 1 >= args.Length)
            return false;

        var parsed = Enum.TryParse(args[i + 1], ignoreCase: true, out ComparisonOutputDto result);
        if (parsed)
        {
            var comparisonOutput = result.ToComparisonOutput();
            return comparisonOutput == ComparisonOutput.InNewWindow ||
                   comparisonOutput == ComparisonOutput.InOriginalWindow;
        }

        return parsed;
    }
}
