/*
 * Gives tests a small fluent check for whether a file exists. File(...) wraps a path in a
 * FileToTest, Should() wraps that in a FileAssertion, and Exist or NotExist checks the disk
 * through FluentAssertions, passing the reason text along.
 */
using System.IO;

using FluentAssertions;

namespace Lornetec.TestUtilities
{
    public static class FileAssertionExtensions
    {
        public class FileAssertion
        {
            private readonly FileToTest file;

            public FileAssertion(FileToTest file)
            {
                this.file = file;
            }

            public void NotExist(string because = "", params object[] reasonArgs)
            {
                // Reads the public Path field at each call, so the check reflects the disk and the
                // path as they are at that moment.
                System.IO.File.Exists(file.Path).Should().BeFalse(because, reasonArgs);
            }

            public void Exist(string because = "", params object[] reasonArgs)
            {
                System.IO.File.Exists(file.Path).Should().BeTrue(because, reasonArgs);
            }
        }

        public class FileToTest
        {
            public string Path;
        }

        public static FileAssertion Should(this FileToTest file)
        {
            return new FileAssertion(file);
        }

        public static FileToTest File(string fName)
        {
            return new FileToTest {Path = fName};
        }
        
        public static FileToTest File(string p1, string p2)
        {
            // Path.Combine returns p2 alone when p2 is rooted.
            return new FileToTest {Path = Path.Combine(p1, p2)};
        }
    }
}
