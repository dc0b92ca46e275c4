/*
 * Pairs up the files in a directory that match a pattern, taking them in sorted path order, and
 * turns a left file's name into a comparison id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.TestUtilities
{
    public class FileAccessUtils
    {
        public static IEnumerable<Tuple<string, string>> GetTestFilePairs(string dir, string searchPattern)
        {
            var filePaths = Directory.GetFiles(dir, searchPattern).OrderBy(x => x).ToArray();
            // Takes files two at a time from the sorted list, so a-left.txt pairs with
            // a-right.txt; with an odd count the loop bound drops the last file.
            for (var i = 0; i < filePaths.Length - 1; i += 2)
            {
                var leftFile = filePaths[i];
                var rightFile = filePaths[i + 1];
                yield return new Tuple<string, string>(leftFile, rightFile);
            }
        }

        public static string PairedComparisonId(string leftFileName)
        {
            return Path.GetFileName(leftFileName).GetWithoutExtension().Replace("-left", "");
        }
    }
}
