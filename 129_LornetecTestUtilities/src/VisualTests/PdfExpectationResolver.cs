/*
 * Maps a visual test case name, with an optional suffix, to two PDF paths. The actual output goes
 * to a temporary file from TempFileFactory.Default, and the expectation sits in the Expectations
 * folder of the visual test directory. SetNewExpectation copies a produced PDF onto the
 * expectation path so that later runs compare against it.
 */
using System;
using Lornetec.Utilities.NetStandard.Files;
using Directory = Lornetec.Utilities.NetStandard.Files.Directory;

namespace Lornetec.TestUtilities.VisualTests
{
    public class PdfExpectationResolver
    {
        private readonly Directory expectationsDir;
        
        public Directory ExpectationsDir => expectationsDir;

        public PdfExpectationResolver(Directory visualTestDir)
        {
            expectationsDir = visualTestDir / "Expectations".Dir();
        }

        public FilePath ResolveActual(string testCaseName, string suffix = null)
        {
            var fileName = suffix == null
                ? testCaseName + ".pdf"
                : testCaseName + "." + suffix + ".pdf";
            
            return TempFileFactory.Default
                .FromFileName(fileName)
                .FilePath;
        }
        
        public FilePath ResolveExpectation(string testCaseName, string suffix = null)
        {
            // With case Invoice and suffix page1 this gives Invoice.page1.expectation.pdf; with no
            // suffix it gives Invoice.expectation.pdf.
            var fileName = suffix == null
                ? testCaseName + ".expectation.pdf"
                : testCaseName + "." + suffix + ".expectation.pdf";
            return expectationsDir / fileName;
        }
        
        public void SetNewExpectation(FilePath newExpectation, string testCaseName, string suffix = null, bool silent = false)
        {
            var expectationTargetPath = ResolveExpectation(testCaseName, suffix).EnsureWritable();
            // The overwrite flag is true, so any existing expectation is replaced.
            newExpectation.CopyTo(expectationTargetPath, true);
            if (!silent)
                Console.WriteLine("New expectation for test case " + testCaseName + " has been recorded");
        }
    }
}
