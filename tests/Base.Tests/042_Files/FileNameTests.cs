/*
 * Tests FileName parsing and the transformations that return new names: extension swap, duplicate
 * suffix, trimming, character replacement, case-insensitive comparison and duplicate resolution
 * for export targets. A parsed name holds the part before its last dot and a FileExtension value,
 * and ToString rebuilds the text from them.
 */
using System.Linq;
using Lornetec.Utilities.NetStandard.Files;
using Xunit;

namespace Lornetec.Base.Tests
{
    public class FileNameTests
    {
        [Fact]
        public void Parse_SplitsAtLastDot()
        {
            var name = FileName.Parse("report.final.docx");

            // Only the last dot separates the extension, so "report.final" stays whole.
            Assert.Equal("report.final", name.WithoutExt);
            Assert.Equal(FileExtension.Docx, name.Extension);
            Assert.Equal("report.final.docx", name.ToString());
        }

        [Fact]
        public void Parse_LeadingDotOnlyIsNoExtension()
        {
            // A dot in the first position does not separate an extension.
            var name = FileName.Parse(".gitignore");

            Assert.Equal(".gitignore", name.WithoutExt);
            Assert.Equal(FileExtension.None, name.Extension);
        }

        [Fact]
        public void Parse_UnlistedExtensionIsUnknownButKeptInText()
        {
            var name = FileName.Parse("data.foo");

            // An unlisted extension maps to Unknown, but ToString still returns the original
            // ".foo" text.
            Assert.Equal(FileExtension.Unknown, name.Extension);
            Assert.Equal("data.foo", name.ToString());
        }

        [Fact]
        public void Extension_AliasesAreTheSameValue()
        {
            // The extension is matched regardless of case, and Excel is the same enum value as
            // Xlsx, so it prints "xlsx".
            Assert.Equal(FileExtension.Xlsx, FileName.Parse("book.XLSX").Extension);
            Assert.Equal(FileExtension.Excel, FileExtension.Xlsx);
            Assert.Equal("xlsx", FileExtension.Excel.ToExtensionString());
        }

        [Fact]
        public void WithExtension_ReplacesExtensionText()
        {
            var name = FileName.Parse("scan.tmp").WithExtension(FileExtension.Pdf);

            Assert.Equal("scan.pdf", name.ToString());
        }

        [Fact]
        public void WithDuplicateSuffix_GoesBeforeExtension()
        {
            Assert.Equal("report (2).pdf", FileName.Parse("report.pdf").WithDuplicateSuffix(2).ToString());
        }

        [Fact]
        public void TrimToLength_KeepsExtension_KeepPrefixCutsTheEnd()
        {
            var name = FileName.Parse("abcdefghij.docx");

            // The full name is 15 characters, and a limit of 11 leaves 6 for the name part once
            // ".docx" is kept. keepPrefix keeps "abcdef", and the default keeps the end, "efghij".
            // A limit above the current length returns the same instance.
            Assert.Equal("abcdef.docx", name.TrimToLength(11, keepPrefix: true).ToString());
            Assert.Equal("efghij.docx", name.TrimToLength(11).ToString());
            Assert.Same(name, name.TrimToLength(100));
        }

        [Fact]
        public void TrimToLengthWithBalancedTrimming_KeepsStartAndEnd()
        {
            var name = FileName.Parse("abcdefghij.pdf");

            // "abcdefghij.pdf" is 14 characters. Trimming to 10 leaves 6 name characters, three
            // from the start and three from the end: "abc" + "hij".
            Assert.Equal("abchij.pdf", name.TrimToLengthWithBalancedTrimming(10, keepPrefix: false).ToString());
        }

        [Fact]
        public void ToWindowsFriendlyFilename_ReplacesInvalidCharacters()
        {
            var name = FileName.Parse("a:b?c.pdf").ToWindowsFriendlyFilename();

            // Both ':' and '?' become '_'.
            Assert.Equal("a_b_c.pdf", name.ToString());
        }

        [Fact]
        public void IgnoreCaseComparer_TreatsCaseVariantsAsEqual()
        {
            Assert.True(FileNameComparer.IgnoreCase.Equals(FileName.Parse("Report.pdf"), FileName.Parse("report.PDF")));
            // Default equality stays case-sensitive; only the comparer ignores case.
            Assert.NotEqual(FileName.Parse("Report.pdf"), FileName.Parse("report.PDF"));
        }

        [Fact]
        public void ResolveExportTargets_SuffixesCaseInsensitiveDuplicates()
        {
            var source = new FilePath("/tmp/src/in.pdf");
            var targets = new[]
            {
                new ExportTarget(source, FileName.Parse("Report.pdf")),
                new ExportTarget(source, FileName.Parse("report.pdf")),
            };

            var names = UniqueFileNameResolver.ResolveExportTargets(targets).Select(t => t.ExportName.ToString()).ToList();

            // The first name is kept. The second, equal to it when case is ignored, gets " (1)"
            // before its extension.
            Assert.Equal(new[] { "Report.pdf", "report (1).pdf" }, names);
        }
    }
}
