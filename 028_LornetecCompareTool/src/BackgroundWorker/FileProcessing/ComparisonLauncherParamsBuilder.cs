/*
 * Turns command-line arguments into a ManyFileLauncherParams that holds the files to open and an
 * optional compare action. FromArgs scans for old, new, output and run flags, and each flag takes
 * the following token only when that token passes a check. When no recognised flag is present,
 * ParseUnknownParams keeps the first two arguments that look like files and lets
 * FileNameToParamHeuristic decide which is old and which is new. FilePathFromParam decides what
 * counts as a file on both routes.
 */
using System.IO;
using System.Diagnostics.CodeAnalysis;
using Lornetec.CompareRunner;
using Lornetec.CompareTool.BackgroundWorker.Models;
using Lornetec.CompareTool.CompareSelector;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.SettingsUi.QuickCompareSettings;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.CompareTool.BackgroundWorker.FileProcessing
{
    public class ComparisonLauncherParamsBuilder
    {
        /// <summary>
        /// These flags send FromArgs down the flag-parsing route, and a new array is built on each
        /// read. Auto-run has only the run and -run forms, with no double-dash form.
        /// </summary>
        public static IEnumerable<string> KnownParams
        {
            get
            {
                return new string[]
                {
                    "old",
                    "new",
                    "-old",
                    "-new",
                    "--old",
                    "--new",
                    "original",
                    "modified",
                    "-original",
                    "-modified",
                    "--original",
                    "--modified",
                    "output",
                    "-output",
                    "--output",
                    "run",
                    "-run"
                };
            }
        }

        public ManyFileLauncherParams FromArgs(string[] args)
        {
            if (args is null)
            {
                return null;
            }

            // No recognised flag is present, e.g. ["a.docx", "b.docx"], so the arguments are
            // treated as bare file paths.
            if (!args.AnyIn(KnownParams))
            {
                return ParseUnknownParams(args);
            }
            else
            {
                // Each flag overwrites these, so a repeated flag keeps its last occurrence, and a
                // later run or output replaces an earlier action.
                string lastOrOld = null;
                string lastOrNew = null;
                CompareAction lastOrAction = null;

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
                            // A flag whose next token is missing or starts with '-' is skipped
                            // without consuming anything, so that token is examined on the next
                            // pass. For ["--old", "a.docx", "--new", "--old", "c.docx"], --new is
                            // skipped, old ends as c.docx and new stays null.
                            if (!WillCrashIfNextArgIfTokenValue(args, i))
                            {
                                continue;
                            }
                            i++;
                            lastOrOld = args[i];
                            break;
                        case "new":
                        case "-new":
                        case "-modified":
                        case "--modified":
                        case "modified":
                        case "--new":
                            if (!WillCrashIfNextArgIfTokenValue(args, i))
                            {
                                continue;
                            }
                            i++;
                            lastOrNew = args[i];
                            break;
                        case "--output":
                        case "output":
                        case "-output":
                            // Only an output naming Redline or Lornetec is consumed. Any other
                            // value leaves the flag ignored and the token handled as an ordinary
                            // argument.
                            if (!WillCrashIfNextArgIsValidComparisonOutputOutput(args, i))
                            {
                                continue;
                            }
                            i++;
                            lastOrAction = CompareAction.FromDescriptorString(args[i]);
                            break;
                        case "run":
                        case "-run":
                            // An autorun argument was explicitly passed.
                            lastOrAction = new CompareAction(null);
                            break;
                    }
                }

                // If nothing was specified through the new, old parameters, try inspecting the unknown parameters.
                if (string.IsNullOrWhiteSpace(lastOrOld) && string.IsNullOrWhiteSpace(lastOrNew))
                {
                    // Every argument is tried as a path, flag tokens included, and all resolvable
                    // ones are kept, not just two. The action gathered from the flags is carried
                    // along.
                    var extraFiles = args
                        .Select(FilePathFromParam)
                        .Where(p => !string.IsNullOrWhiteSpace(p))
                        .ToList();

                    // When any files are found then return them as files to be simply launched in the desktop.
                    if (extraFiles.Count > 0)
                    {
                        return new ManyFileLauncherParams(extraFiles.AsImmutableList(), lastOrAction);
                    }
                }
                
                // Otherwise attempt to run create a comparison/version between the pair.
                if (lastOrAction == null)
                {
                    if (args.Any(a => a == "run" || a == "-run"))
                    {
                        lastOrAction = new CompareAction(null);
                    }
                }

                // Either entry can be null, e.g. passing only --old a.docx gives [a.docx, null].
                return new ManyFileLauncherParams(new[] { lastOrOld, lastOrNew }.AsImmutableList(), lastOrAction);
            }
        }

        /// <summary>
        /// Keeps, in argument order, at most the first two arguments that resolve to a path. With
        /// fewer than two, the list is returned as is; with two, the file-name heuristic orders
        /// them. No action is attached on this route.
        /// </summary>
        private ManyFileLauncherParams ParseUnknownParams(string[] a)
        {
            List<string> paths = new List<string>();

            foreach (string f in a)
            {
                if (string.IsNullOrWhiteSpace(f))
                {
                    continue;
                }

                string p = FilePathFromParam(f);
                if (!string.IsNullOrWhiteSpace(p))
                {
                    paths.Add(p);
                    if (paths.Count == 2)
                    {
                        break;
                    }
                }
            }

            if (paths.Count < 2)
            {
                return new ManyFileLauncherParams(paths.AsImmutableList(), null);
            }

            var heuristic = new FileNameToParamHeuristic();
            var (lastOld, lastNew) = heuristic.UseFileNameHeuristic(paths.ToArray());

            return new ManyFileLauncherParams(new[] { lastOld, lastNew }.AsImmutableList(), null);
        }

        private static string FilePathFromParam(string param)
        {
            if (string.IsNullOrWhiteSpace(param))
            {
                return default;
            }

            if (param.StartsWithMatchingCase("lornetec://"))
            {
                Uri uri = new Uri(param);
                if (File.Exists(uri.LocalPath))
                {
                    return uri.LocalPath;
                }
            }
            else if (param.IsSupportedDocument() || File.Exists(param))
            {
                return param;
            }

            return default;
        }

        /// <summary>
        /// True when a next token exists and does not begin with '-', meaning it can be taken as
        /// the flag's value.
        /// </summary>
        private static bool WillCrashIfNextArgIfTokenValue(string[] a, int i)
        {
            if (i + 1 >= a.Length)
            {
                return false;
            }

            return !a[i + 1].StartsWith('-');
        }
        /// <summary>
        /// True only when the next token parses, ignoring case, as a ComparisonOutputDto that maps
        /// to Redline or Lornetec.
        /// </summary>
        private static bool WillCrashIfNextArgIsValidComparisonOutputOutput(string[] a, int i)
        {
            if (i + 1 >= a.Length)
            {
                return false;
            }

            bool result = Enum.TryParse<ComparisonOutputDto>(a[i + 1], ignoreCase: true, out var comparisonOutput);
            if (result)
            {
                var comparisonOutputValue = comparisonOutput.ToComparisonOutput();
                result = comparisonOutputValue == ComparisonOutput.Redline
                    || comparisonOutputValue == ComparisonOutput.Lornetec;
            }
            return result;
        }
    }
}
