using Lornetec.Docx.Common;
using Lornetec.Docx.Common.Settings;
using Lornetec.Ioc;
using Lornetec.Office.InstallationInfo;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using log4net;
using System.Threading;

namespace Lornetec.Office.Word
{
  /// <summary>
  /// Every public operation runs its Word automation inside SynchronizeAndCleanup and disposes the
  /// Word instance when the work is done.
  /// </summary>
  public class WordApi : OfficeInteropApiBase, IDocxToPdfConverter, IOfficeFileConverter, IPdfToDocxConverter
  {
    private static readonly ILog log = LogManager.GetLogger(typeof(WordApi));

    private readonly IOfficeInstallationFinder _officeInstallationFinder;

    private WordInteropInstancePolicy WordInteropInstancePolicy { get; set; }

    /// <summary>
    /// A single shared Word instance runs operations one at a time; separate instances run in parallel.
    /// </summary>
    public WordApi(WordInteropPolicy interopPolicy, IOfficeInstallationFinder officeInstallationFinder)
      : base(interopPolicy.InstancePolicy == WordInteropInstancePolicy.SingleInstance
          ? InteropOperationMode.Sequential
          : InteropOperationMode.Parallel)
    {
      WordInteropInstancePolicy = interopPolicy.InstancePolicy;
      _officeInstallationFinder = officeInstallationFinder;
    }

    /// <summary>
    /// Checked before any Word instance is created, so a missing installation fails with
    /// WordNotInstalledException rather than an interop error.
    /// </summary>
    private void AssertWordIsInstalled()
    {
      if (!_officeInstallationFinder.GetInstallationInfo().Available)
        throw new WordNotInstalledException();
    }

    internal override IOfficeInteropConverter CreateOfficeInstance()
    {
      // The instance policy decides how the Word instance is obtained; each call returns a new
      // WordApplication that the caller must dispose.
      return WordApplication.Create(WordInteropInstancePolicy);
    }

    /// <summary>
    /// Convert a file to a Pdf using Microsoft Word as the backend
    /// </summary>
    /// <param name="originalFilePath">The filepath of the file to be converted</param>
    /// <param name="outputPdfFilePath">The desired location for the converted PDF file</param>
    /// <param name="redlineSettings">Optional appearance settings for revisions, comments and movements in the converted PDF</param>
    /// <param name="showComments">Set to false to hide comments in the output PDF file.</param>
    /// <param name="pagesCount">The number of pages to generate from the source document. Only specify if converting to PDF</param>
    /// <param name="cancellationToken">Used to abort conversion</param>
    public void ConvertFileToPdf(
      string originalFilePath,
      string outputPdfFilePath,
      RedlineSettings redlineSettings,
      bool showComments = true,
      int pagesCount = 0,
      CancellationToken? cancellationToken = null,
      PdfCommentDisplayHint commentDisplayHint = PdfCommentDisplayHint.Default)
    {
      log.Info("Converting File to Pdf using MS Word backend");
      AssertWordIsInstalled();

      // The Word instance is created and disposed inside the synchronized block, so it cannot
      // outlive the cleanup that follows.
      SynchronizeAndCleanup(() => {
        using (WordApplication application = (WordApplication)CreateOfficeInstance()) {
          var options = OfficeToPdfConversionOptions(redlineSettings, showComments, pagesCount);

          application.ConvertFileToPdf(originalFilePath, outputPdfFilePath, options);
          // Cancellation is checked only after Word finishes, so a cancelled call may still have
          // written the output file.
          cancellationToken?.ThrowIfCancellationRequested();

          return true;
        }
      });
    }

    /// <summary>
    /// Converts a word compatible file to a Docx file.
    /// </summary>
    /// <param name="originalFilePath">The filepath of the file to be converted</param>
    /// <param name="outputFilePath">The desired location for the converted Docx file</param>
    /// <param name="cancellationToken">Used to abort conversion</param>
    public void ConvertFileToDocx(string originalFilePath, string outputFilePath, bool stripLineNumbers = false, CancellationToken cancellationToken = new CancellationToken())
    {
      log.Info("Converting File to Docx using MS Word backend");
      // Input may be PDF, HTML or any type Word handles, but the output must be DOCX.
      Assert.That(
        originalFilePath.IsPdf() || originalFilePath.IsHandledByWord() || originalFilePath.IsHtml(),
        "originalFilePath.IsPdf() || originalFilePath.IsHandledByWord() || originalFilePath.IsHtml()");
      Assert.That(outputFilePath.IsDocx(), "outputFilePath.IsDocx()");

      AssertWordIsInstalled();
      // Checked before Word starts, so a request that is already cancelled never launches Word.
      cancellationToken.ThrowIfCancellationRequested();

      SynchronizeAndCleanup(() => {
        using (WordApplication word = (WordApplication)CreateOfficeInstance())
        {
          word.ConvertToDocx(originalFilePath, outputFilePath);
          cancellationToken.ThrowIfCancellationRequested();

          return true;
        }
      });
    }

    /// <summary>
    /// Compares 2 word compatible documents in Word.
    /// </summary>
    /// <param name="olderFile">An older version of the Microsoft Word file</param>
    /// <param name="newerFile">The newer version of the Microsoft Word file</param>
    public void LaunchComparison(string olderFile, string newerFile)
    {
      AssertWordIsInstalled();

      SynchronizeAndCleanup(() => {
        using (WordApplication word = (WordApplication)CreateOfficeInstance())
        {
          word.LaunchComparison(olderFile, newerFile);
          return true;
        }
      });
    }

    private static OfficeToPdfConversionOptions OfficeToPdfConversionOptions(
      RedlineSettings settings,
      bool showComments,
      int pagesCount)
    {
      // Revisions and bookmarks are always on; only comments and page count come from the caller.
      return new OfficeToPdfConversionOptions {
        ShowRevisions = true,
        OutputBookmarks = true,
        RedlineSettings = settings,
        PagesCount = pagesCount,
        ShowComments = showComments,
      };
    }

    /// <summary>
    /// This opens and closes a full Word instance just to answer the query.
    /// </summary>
    public bool CanOverrideSettings() => SynchronizeAndCleanup(
      () => {
        using (WordApplication word = (WordApplication)CreateOfficeInstance())
          return word.CanOverrideSettings();
      });
  }
}
