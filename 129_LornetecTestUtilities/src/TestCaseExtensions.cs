/*
 * Discovers paired test cases in a directory, where each case is a NAME-left.* file with a
 * matching NAME-right.* file, and returns the case names or their file pairs. ResolveResourceDir
 * finds a resource folder beside the bin directory of the calling assembly.
 */
using System.Collections.Generic;
using System.Linq;

using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using Directory = Lornetec.Utilities.NetStandard.Files.Directory;
using System.Reflection;

namespace Lornetec.TestUtilities
{
    public static class TestCaseExtensions
    {
        /// <summary>
        /// Skips names starting with ~. For example, report-left.docx yields report, and Distinct
        /// merges a case that has several left files with different extensions.
        /// </summary>
        public static IEnumerable<string> GetTestCaseNames(this Directory directory) =>
            directory
                .Glob("*-left.*")
                .Where(filePath => !filePath.Name.ToString().StartsWithIgnoringCase("~"))
                .Select(filePath => filePath.Name.WithoutExt.Replace("-left", ""))
                .Distinct();
        
        /// <summary>
        /// Throws when no file matches, because First is used; when several extensions match, the
        /// first glob result wins.
        /// </summary>
        public static FilePath GetLeftTestCaseFile(this Directory directory, string testCaseName) =>
            directory.Glob(testCaseName + "-left.*").First();

        public static FilePath GetRightTestCaseFile(this Directory directory, string testCaseName) =>
            directory.Glob(testCaseName + "-right.*").First();

        public static (FilePath left, FilePath right) GetTestCaseFiles(this Directory directory, string testCaseName) =>
            (directory.GetLeftTestCaseFile(testCaseName), directory.GetRightTestCaseFile(testCaseName));
        
        public static Directory ResolveResourceDir(string resourceDir = "Resources")
        {
            // GetCallingAssembly makes the result depend on which assembly calls this method.
            var dir = ((FilePath)Assembly.GetCallingAssembly().Location).Parent.AssertNotNull();
            while (dir.Name != "bin")
                dir = dir.Parent;

            return dir.Parent / resourceDir.Dir(); //e.g. Lornetec.Compare/Tests/Blackbox/Resources
        }
    }
}
