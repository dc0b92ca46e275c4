/*
 * Tests the order of the text-only comparer's checks when Aspose.Words cannot be activated.
 * Comparer builds a TextOnlyDocxComparer from a WordsActivator whose licence repository asks
 * Policy, a temp-file factory rooted in the test folder, and an inner DocxComparer. When
 * Aspose.Words is allowed, the missing embedded licence raises LicenseException and no file is
 * written. When it is denied, LicenseAccessDeniedException is thrown even with a cancelled token.
 */
using System;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using Lornetec.Aspose.Words;
using Lornetec.Docx.Compare;
using Lornetec.Docx.Compare.TextOnly;
using Lornetec.ThirdParty.License;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Files;
using Xunit;
using Directory = Lornetec.Utilities.NetStandard.Files.Directory;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Lornetec.Word.Tests;

/// <summary>
/// The text-only compare activates Aspose.Words before it reads either file, so with no embedded
/// licence the compare is stopped at the licence gate (as 110's converter tests are).
/// </summary>
public sealed class TextOnlyDocxComparerTests : IDisposable
{
    private readonly string dir = Path.Combine(Path.GetTempPath(), "textonly-compare-" + Guid.NewGuid().ToString("N"));

    public TextOnlyDocxComparerTests() => System.IO.Directory.CreateDirectory(this.dir);

    public void Dispose() => System.IO.Directory.Delete(this.dir, true);

    /// <summary>
    /// Only the Aspose.Words answer comes from the constructor argument; every other licence is
    /// refused.
    /// </summary>
    private sealed class Policy(bool words) : IThirdPartyLicenseAccessControl
    {
        public bool CanUseAsposeCellsLicense() => false;

        public bool CanUseAsposeSlidesLicense() => false;

        public bool CanUseAsposeWordsLicense() => words;

        public bool CanUseApryseLicense() => false;

        public bool CanUseTungstenLicense() => false;
    }

    private string WriteDocx(string name, string text)
    {
        string path = Path.Combine(this.dir, name);
        using var doc = WordprocessingDocument.Create(path, DocumentFormat.OpenXml.WordprocessingDocumentType.Document);
        doc.AddMainDocumentPart().Document = new W.Document(new W.Body(new W.Paragraph(new W.Run(new W.Text(text)))));
        return path;
    }

    private TextOnlyDocxComparer Comparer(bool allowWords)
    {
        var context = new Lornetec.Monitoring.TrackContext();
        var reporting = new DocxReporting(new Lornetec.Monitoring.TrackMessageUtils(context, new Lornetec.Monitoring.Metadata.DeleteTrackMetadataResolver(context)));
        // Temp files go into this.dir, so any file the compare leaves behind would show up in the
        // directory listing checked below.
        var tempFiles = new CustomTempFileFactory(new Directory(this.dir));
        return new TextOnlyDocxComparer(
            new WordsActivator(new LicenseRepository(new Policy(allowWords))),
            tempFiles,
            new DocxComparer(new CurrentTimeService(), reporting, tempFiles));
    }

    [Fact]
    public void Compare_ChangedWord_StopsAtMissingEmbeddedLicenceBeforeWritingAnything()
    {
        string left = this.WriteDocx("left.docx", "The quick brown fox.");
        string right = this.WriteDocx("right.docx", "The quick red fox.");

        Assert.Throws<LicenseException>(() => this.Comparer(allowWords: true).Compare(left, right, null, null));
        // The folder holds only the two inputs, so nothing was written before the failure. Order
        // sorts the names so the check does not depend on the order GetFiles returns.
        Assert.Equal(new[] { "left.docx", "right.docx" }, System.IO.Directory.GetFiles(this.dir).Select(Path.GetFileName).Order());
    }

    [Fact]
    public void Compare_LicenceDenialComesBeforeCancellation()
    {
        string left = this.WriteDocx("left.docx", "The quick brown fox.");
        string right = this.WriteDocx("right.docx", "The quick red fox.");

        // The token is already cancelled, so getting the denial rather than
        // OperationCanceledException shows that the licence is checked first.
        Assert.Throws<LicenseAccessDeniedException>(() =>
            this.Comparer(allowWords: false).Compare(left, right, null, new System.Threading.CancellationToken(true)));
    }
}
