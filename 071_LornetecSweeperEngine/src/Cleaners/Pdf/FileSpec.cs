/*
 * Handles files embedded in a PDF. A file specification dictionary is recognised, its name is
 * resolved, and the stream under /EF /F is either scanned or cleaned by the dispatching cleaner as
 * a child file named after that name. Date values in the stream's /Params dictionary are reported
 * as metadata of that child. During cleaning, the policy's action for each date is applied to
 * /Params in place. The cleaned bytes are re-encoded with the stream's own filters only when every
 * filter is supported and the decode parameters are defaults; otherwise the decoded bytes go to
 * ReplaceData. ScanParams is the shared walk used by both the scan and clean paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Lornetec.PDF.Qpdf;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Utilities.NetStandard.Extensions;

using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;

namespace Lornetec.Sweeper.Engine.Cleaners.Pdf;

internal static class FileSpec
{
    // https://pdfa.org/wp-content/uploads/2013/08/PDFA-Embedded-Technical-Notes.pdf
    private static readonly string[] ParamsFileKeys = { "/UF", "/Unix", "/Mac", "/Dos" };

    private record ParamsKey(string Key, Func<string, MetadataEntry> ToEntry);

    /// <summary>
    /// Each entry pairs a /Params key with the metadata entry built from its string value; only
    /// these two keys are read.
    /// </summary>
    private static readonly ParamsKey[] ParamsKeys =
    {
        new("/CreationDate", s => new MetadataEntry.CreatedDate(s)),
        new("/ModDate", s => new MetadataEntry.ModifiedDate(s)),
    };

    public static bool IsFilespec(QPdfDict dict)
    {
        return dict.TryGetValue<QPdfName>("/Type", out var t) && t.Value == "/Filespec";
    }

    public static string GetFileName(QPdfDict filespec)
    {
        // Prefer one of these over F.
        foreach (var key in ParamsFileKeys)
        {
            if (filespec.TryGetValue<QPdfString>(key, out var fileName))
            {
                return fileName.Value;
            }
        }

        // Reached only when none of the preferred keys holds a string.
        return filespec.GetKey<QPdfString>("/F").Value;
    }

    public static void ScanFileSpec(IDispatchingCleaner cleaner, Policies.Config config, QPdfDict fileSpec, FileScanBuilder report)
    {
        var fileName = GetFileName(fileSpec);

        var file = new MetadataEntry.AttachedFiles(fileName);
        // The attachment itself is reported first, and its dates are then added as children under
        // the same fileName.
        report.Add(file);

        var ef = fileSpec.GetKey<QPdfDict>("/EF");
        var stream = ef.GetKey<QPdfStream>("/F");

        if (stream.GetDict().TryGetValue<QPdfDict>("/Params", out var paramsDict))
        {
            ScanParams(paramsDict, (key, entry) =>
            {
                report.AddChild(fileName, entry);
            });
        }

        // The stream's data is wrapped in memory and scanned as a child named fileName under the
        // current report path.
        using var inFile = new MemoryStream(stream.GetData());
        cleaner.ScanChild(config, report.Report, report.Path, fileName, inFile);
    }

    public static void CleanFileSpec(IDispatchingCleaner cleaner, Policies.Config config, QPdfDict fileSpec, FileCleaningBuilder report)
    {
        var fileName = GetFileName(fileSpec);

        var file = new MetadataEntry.AttachedFiles(fileName);

        var dict = fileSpec.GetKey<QPdfDict>("/EF");
        var stream = dict.GetKey<QPdfStream>("/F");

        if (stream.GetDict().TryGetValue<QPdfDict>("/Params", out var paramsDict))
        {
            // The child's path, so that policy lookups and report entries for its dates sit under
            // the attachment name.
            var path = report.Path.Extend(ResourceId.From(fileName));

            void CleanParams(string key, MetadataEntry entry)
            {
                var action = config.Policy.GetAction(path, entry);
                switch (action)
                {
                    case CleaningAction.Preserve:
                        break;

                    case CleaningAction.Remove:
                        paramsDict.RemoveKey(key);
                        break;

                    case CleaningAction.StringReplace stringReplace:
                        paramsDict.ReplaceKey(key, stringReplace.Value);
                        break;
                }

                // Recorded for every action, including Preserve and any action not matched above.
                report.Report.Add(path, entry, action);
            }

            ScanParams(paramsDict, CleanParams);
        }

        // Preserve encoding when specified in PDF.
        var dataDict = stream.GetDict();

        // /Filter may be a single name or an array; SelfOrDescendants flattens both forms into an
        // ordered list of filter names.
        var filters = dataDict.TryGetValue("/Filter", out var filterObject) // See: https://pdfa.org/norm-refs/#3111-general
            ? filterObject.SelfOrDescendants<QPdfName>().Select(f => f.Value).ToList()
            : new List<string>();

        // For example, /Filter /FlateDecode with no /DecodeParms gives true if FlateDecode is
        // supported, while a stream with no /Filter gives an empty list and false.
        var canEncode =
            filters.Count > 0 && filters.All(PdfFilters.IsSupported) // We can encode what they asked for
            && HasDefaultDecodeParms(dataDict); // And we'll use it as they'd expect

        using var inFile = new MemoryStream(stream.GetData());
        using var decodedInFile = cleaner.CleanChild(config, report.Report, report.Path, fileName, inFile);
        var decodedOutFile = decodedInFile.ReadFully();

        if (canEncode)
        {
            var rawStreamData = PdfFilters.Encode(decodedOutFile, filters);
            // The same filter list is passed with the raw bytes, so the declared filters match the
            // encoding that was applied.
            stream.ReplaceRawData(rawStreamData, filters);
        }
        else
        {
            stream.ReplaceData(decodedOutFile);
        }
    }

    private static bool HasDefaultDecodeParms(QPdfDict dataDict)
    {
        // A missing /DecodeParms means every filter uses its defaults.
        if (!dataDict.HasKey("/DecodeParms"))
        {
            return true;
        }

        return IsDefaultDecodeParms(dataDict.GetKey("/DecodeParms"));
    }

    /// <summary>
    /// The array form holds one entry per filter, and a null entry means defaults for that filter.
    /// Any other object type counts as non-default.
    /// </summary>
    private static bool IsDefaultDecodeParms(QPdfObject decodeParms) => decodeParms switch
    {
        QPdfNull => true,
        QPdfDict dict => IsDefaultDecodeParms(dict),
        QPdfArray array => array.Items.All(IsDefaultDecodeParms),
        _ => false
    };

    /// <summary>
    /// Only /Predictor with integer value 1 is allowed; {/Predictor 12} or {/Columns 4} return
    /// false, and an empty dictionary returns true.
    /// </summary>
    private static bool IsDefaultDecodeParms(QPdfDict decodeParms)
    {
        foreach (var key in decodeParms.GetKeys())
        {
            if (key != "/Predictor")
            {
                return false;
            }

            if (
                !decodeParms
                    .TryGetValue<QPdfInteger>(key, out var value)
                || value.Value != 1)
            {
                return false;
            }
        }

        return true;
    }

    private static void ScanParams(QPdfDict paramsDict, Action<string, MetadataEntry> processEntry)
    {
        foreach (var key in ParamsKeys)
        {
            // Missing, non-string or empty values are skipped, so processEntry only receives
            // non-empty dates.
            if (paramsDict.TryGetValue<QPdfString>(key.Key, out var value) && !value.Value.IsNullOrEmpty())
            {
                var entry = key.ToEntry(value.Value);
                processEntry(key.Key, entry);
            }
        }
    }
}
