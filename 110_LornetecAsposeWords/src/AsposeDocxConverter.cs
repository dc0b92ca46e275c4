/*
 * Converts word-processing files with Aspose.Words: Word-readable input to PDF or HTML, PDF, HTML
 * or Word-readable input to DOCX, and a protected file to an unprotected copy. It also builds a
 * one-run DOCX from text. Every public entry point reaches the shared WordsActivator before any
 * Document is built, so the library licence is set first. Cancellation reaches the library through
 * OperationInterruptCallback objects attached to loading, layout and saving, with explicit token
 * checks between those stages. Revision and comment rendering is set on the loaded document's
 * LayoutOptions, and RedlineTextStyleExtensions translates the app's redline settings into the
 * library's colours, effects and bar positions.
 */
using System;
using System.Drawing;
using System.Threading;
using Lornetec.Docx.Common;
using Lornetec.Docx.Common.Settings;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using log4net;
using Aspose.Words;
using Aspose.Words.Drawing;
using Aspose.Words.Layout;
using Aspose.Words.Loading;
using Aspose.Words.Saving;

namespace Lornetec.Aspose.Words
{
    /// <summary>
    /// An implementation of <see cref="IDocxToPdfConverter"/> that uses Aspose's file handling library internally.
    /// </summary>
    public sealed class AsposeDocxConverter : IDocxToPdfConverter, IOfficeFileConverter, IPdfToDocxConverter, IDocxCreator
    {
        /// <summary>
        /// Shared licence setter; only its first Activate call does any work, so calling it at the
        /// start of each method is cheap.
        /// </summary>
        private readonly WordsActivator activator;

        private static readonly ILog Log = LogManager.GetLogger(typeof(AsposeDocxConverter));

        public AsposeDocxConverter(WordsActivator activator)
        {
            this.activator = activator;
        }

        /// <summary>
        /// Writes content as one run in the given font into a new blank document. Save is called
        /// with no options, so the output format comes from documentPath's extension.
        /// </summary>
        public void CreateDocxFile(string documentPath, string content, string font)
        {
            this.activator.Activate();

            var doc = new Document();
            var builder = new DocumentBuilder(doc);

            builder.Font.Name = font;
            builder.Write(content);
            doc.Save(documentPath);
        }

        /// <summary>
        /// Loads originalFilePath with the password and saves it to outputFilePath in the format
        /// its extension selects, with no password on the copy. Cancellation is checked before
        /// loading, during loading through the callback, and once more before saving; the save
        /// itself has no callback. A wrong password surfaces as InvalidPasswordException. An
        /// unsupported output extension throws ArgumentOutOfRangeException from MakeSaveOptions,
        /// only after the load has succeeded.
        /// </summary>
        public void Validate(string originalFilePath, string outputFilePath, string password, CancellationToken? cancellationToken = null)
        {
            this.activator.Activate();

            var ct = cancellationToken ?? CancellationToken.None;
            ct.ThrowIfCancellationRequested();

            try
            {
                var callback = new OperationInterruptCallback(ct);
                var loadOptions = new LoadOptions { Password = password, ProgressCallback = callback };
                var doc = new Document(originalFilePath, loadOptions);
                var saveOptions = MakeSaveOptions(outputFilePath);
                if (outputFilePath.IsDocx())
                {
                    doc.RemoveMacros();
                }

                ct.ThrowIfCancellationRequested();
                doc.Save(outputFilePath, saveOptions);
            }
            catch (IncorrectPasswordException e)
            {
                throw new InvalidPasswordException(e);
            }
        }

        /// <summary>
        /// Picks save options from the destination extension. Password = null on each format that
        /// accepts a password leaves the saved copy unencrypted even when the source was encrypted.
        /// Docm sets SaveFormat explicitly because OoxmlSaveOptions otherwise targets DOCX, and any
        /// extension outside these five throws.
        /// </summary>
        private static SaveOptions MakeSaveOptions(string destFilePath)
        {
            switch (((FilePath)destFilePath).Extension)
            {
                case FileExtension.Docx:
                    return new OoxmlSaveOptions { Password = null };

                case FileExtension.Docm:
                    return new OoxmlSaveOptions { SaveFormat = SaveFormat.Docm, Password = null };

                case FileExtension.Doc:
                    return new DocSaveOptions { Password = null };

                case FileExtension.Odt:
                    return new OdtSaveOptions { Password = null };

                case FileExtension.Rtf:
                    return new RtfSaveOptions();

                default:
                    throw new ArgumentOutOfRangeException(nameof(destFilePath));
            }
        }

        /// <summary>
        /// Simple overload: opens with the given password (empty by default) and shows comments as
        /// balloons. It applies no redline styling, so revision marks stay hidden, and it offers no
        /// cancellation.
        /// </summary>
        public void ConvertFileToPdf(string originalFilePath, string outputPdfFilePath, string password = "")
        {
            var loadOptions = new LoadOptions() { Password = password };
            this.ConvertFileToPdfInternal(originalFilePath, outputPdfFilePath, null, true, loadOptions);
        }

        /// <summary>
        /// Passes no load options, so a password-protected source fails with
        /// InvalidPasswordException. A pagesCount of zero or less exports every page.
        /// </summary>
        public void ConvertFileToPdf(string originalFilePath, string outputPdfFilePath, RedlineSettings redlineSettings, bool showComments = true, int pagesCount = 0, CancellationToken? cancellationToken = null, PdfCommentDisplayHint commentDisplayHint = PdfCommentDisplayHint.Default)
        {
            this.ConvertFileToPdfInternal(originalFilePath, outputPdfFilePath, redlineSettings, showComments, null, pagesCount, cancellationToken, commentDisplayHint);
        }

        private void ConvertFileToPdfInternal(
            string originalFilePath,
            string outputPdfFilePath,
            RedlineSettings? redlineSettings,
            bool showComments,
            LoadOptions? loadOptions = null,
            int pagesCount = 0,
            CancellationToken? cancellationToken = null,
            PdfCommentDisplayHint commentDisplayHint = PdfCommentDisplayHint.Default)
        {
            Log.Info("Converting File to Pdf using Aspose backend");

            this.activator.Activate();

            try
            {
                // Load options are created only when a token must be attached. Otherwise they stay
                // null for library defaults, or they are the caller's options carrying the
                // password.
                if (cancellationToken != null)
                {
                    loadOptions ??= new LoadOptions();
                    loadOptions.ProgressCallback = new OperationInterruptCallback(cancellationToken.Value);
                }

                var doc = new Document(originalFilePath, loadOptions);

                // Marks and bars start hidden. ApplyRedlineSettingsToDoc is the only step that
                // turns marks back on, so without redline settings tracked changes are not marked
                // in the PDF.
                doc.LayoutOptions.RevisionOptions.ShowRevisionMarks = false;
                doc.LayoutOptions.RevisionOptions.ShowRevisionBars = false;
                doc.LayoutOptions.CommentDisplayMode = ToAsposeCommentDisplayMode(showComments, commentDisplayHint);

                if (cancellationToken != null)
                {
                    // Layout gets its own callback so cancellation can interrupt page building as
                    // well as loading and saving.
                    doc.LayoutOptions.Callback = new OperationInterruptCallback(cancellationToken.Value);
                }

                if (redlineSettings != null)
                {
                    ApplyRedlineSettingsToDoc(doc, redlineSettings);
                }

                // Explicit checks between stages stop the work even when no callback has fired
                // since the token was cancelled.
                cancellationToken?.ThrowIfCancellationRequested();

                // Builds the page layout after every layout option is set, so the revision and
                // comment settings apply to the pages the save writes.
                doc.UpdatePageLayout();

                cancellationToken?.ThrowIfCancellationRequested();

                // Overload resolution picks the int version that returns PdfSaveOptions, not the
                // path-based MakeSaveOptions.
                var saveOptions = MakeSaveOptions(pagesCount);
                if (cancellationToken != null)
                {
                    var saveCallback = new OperationInterruptCallback(cancellationToken.Value);
                    saveOptions.ProgressCallback = saveCallback;
                }

                doc.Save(outputPdfFilePath, saveOptions);
            }
            catch (IncorrectPasswordException e)
            {
                throw new InvalidPasswordException(e);
            }
            catch (OperationCanceledException)
            {
                // Don't wrap
                throw;
            }
            catch (Exception e)
            {
                // Anything else, including ArgumentOutOfRangeException from the redline mappings,
                // becomes PdfConversionException. The two earlier catches keep password and
                // cancellation errors from being wrapped here.
                throw new PdfConversionException("Internal conversion from DOCX to PDF failed.", e);
            }
        }

        /// <summary>
        /// Writes DOCX with macros removed from any input the first assert accepts. There is no
        /// password, and library errors are not wrapped, unlike the PDF path. Cancellation is
        /// checked before loading, through callbacks during load and save, and between them.
        /// </summary>
        public void ConvertFileToDocx(string originalFilePath, string outputFilePath, bool stripLineNumbers = false, CancellationToken cancellationToken = default)
        {
            Log.Info("Converting File to Docx using Aspose backend");

            this.activator.Activate();

            Assert.That(originalFilePath.IsPdf() || originalFilePath.IsHandledByWord() ||originalFilePath.IsHtml(), "originalFilePath.IsPdf() || originalFilePath.IsHandledByWord() || originalFilePath.IsHtml()");
            Assert.That(outputFilePath.IsDocx(), "outputFilePath.IsDocx()");

            cancellationToken.ThrowIfCancellationRequested();

            var callback = new OperationInterruptCallback(cancellationToken);
            var loadOptions = new LoadOptions { ProgressCallback = callback };
            var doc = new Document(originalFilePath, loadOptions);

            doc.RemoveMacros();

            cancellationToken.ThrowIfCancellationRequested();

            var saveCallback = new OperationInterruptCallback(cancellationToken);

            var saveOptions = new OoxmlSaveOptions { ProgressCallback = saveCallback };
            doc.Save(outputFilePath, saveOptions);
        }

        /// <summary>
        /// Renders a DOCX to HTML with comments always hidden and revision marks hidden unless
        /// redline settings are given. It has no password or cancellation handling.
        /// </summary>
        public void ConvertFileToHtml(FilePath originalFilePath, FilePath outputFilePath, RedlineSettings redlineSettings)
        {
            Log.Info("Opening Docx File using Aspose backend");

            this.activator.Activate();

            Assert.That(originalFilePath.IsDocx(), "originalFilePath.IsDocx()");
            Assert.That(outputFilePath.IsHtml(), "outputFilePath.IsHtml()");

            var doc = new Document((string)originalFilePath) {
                LayoutOptions = {
                    RevisionOptions = {
                        ShowRevisionMarks = false,
                        ShowRevisionBars = false
                    },
                    CommentDisplayMode = CommentDisplayMode.Hide,
                }
            };

            if (redlineSettings != null)
            {
                ApplyRedlineSettingsToDoc(doc, redlineSettings);
                // Overrides the bar choice made by ApplyRedlineSettingsToDoc, so HTML output never
                // carries revision bars.
                doc.LayoutOptions.RevisionOptions.ShowRevisionBars = false;
            }

            // List numbers are written as inline text in each item, and PrettyFormat indents the
            // generated markup.
            var saveOptions = new HtmlSaveOptions()
            {
                SaveFormat = SaveFormat.Html,
                ExportListLabels = ExportListLabels.AsInlineText,
                PrettyFormat = true
            };

            doc.Save((string)outputFilePath, saveOptions);
        }

        /// <summary>
        /// PDF options used by every PDF conversion: the outline panel opens on viewing, no
        /// bookmarks come from headers or footers, and fields keep their stored results instead of
        /// being recalculated.
        /// </summary>
        private static PdfSaveOptions MakeSaveOptions(int pagesCount = 0)
        {
            var options = new PdfSaveOptions
            {
                PageMode = PdfPageMode.UseOutlines,
                HeaderFooterBookmarksExportMode = HeaderFooterBookmarksExportMode.None,
                UpdateFields = false
            };

            // PageRange is zero-based and inclusive, so pagesCount 3 gives pages 0 to 2, the first
            // three. A count of zero or less exports all pages.
            options.PageSet = pagesCount > 0 ? new PageSet(new PageRange(0, pagesCount - 1)) : PageSet.All;
            return options;
        }

        /// <summary>
        /// Writes each library warning's description to this class's log at warn level, prefixed
        /// with [Aspose].
        /// </summary>
        private class WarningLogger : IWarningCallback
        {
            public void Warning(WarningInfo info)
            {
                Log.Warn($"[Aspose] {info.Description}");
            }
        }

        /// <summary>
        /// Turns revision marks on and gives deletions, insertions, moved-from and moved-to text
        /// their colour and effect from the settings. Bars show unless the revised-line mark is
        /// None, sit on the side the mark names, and are always black. An unmapped colour or
        /// decoration throws ArgumentOutOfRangeException from the extension methods below.
        /// </summary>
        private static void ApplyRedlineSettingsToDoc(Document doc, RedlineSettings settings)
        {
            var revisionOptions = doc.LayoutOptions.RevisionOptions;

            revisionOptions.ShowRevisionMarks = true;

            revisionOptions.DeletedTextColor = settings.TextDeletion.ToAsposeColour();
            revisionOptions.InsertedTextColor = settings.TextInsertion.ToAsposeColour();
            revisionOptions.MovedFromTextColor = settings.TextMoveFrom.ToAsposeColour();
            revisionOptions.MovedToTextColor = settings.TextMoveTo.ToAsposeColour();

            revisionOptions.DeletedTextEffect = settings.TextDeletion.ToAsposeEffect();
            revisionOptions.InsertedTextEffect = settings.TextInsertion.ToAsposeEffect();
            revisionOptions.MovedFromTextEffect = settings.TextMoveFrom.ToAsposeEffect();
            revisionOptions.MovedToTextEffect = settings.TextMoveTo.ToAsposeEffect();

            revisionOptions.ShowRevisionBars = settings.RevisedLine.Mark != WordMarkupRevisedLineMark.None;
            revisionOptions.RevisionBarsPosition = settings.RevisedLine.Mark.ToAsposeAlignment();
            revisionOptions.RevisionBarsColor = RevisionColor.Black;
        }

        /// <summary>
        /// showComments false hides comments whatever the hint. ShowInAnnotations maps across, and
        /// every other hint, Default included, gives balloons.
        /// </summary>
        private static CommentDisplayMode ToAsposeCommentDisplayMode(bool showComments, PdfCommentDisplayHint commentDisplayHint)
        {
            if (!showComments) return CommentDisplayMode.Hide;

            return commentDisplayHint switch
            {
                PdfCommentDisplayHint.ShowInAnnotations => CommentDisplayMode.ShowInAnnotations,
                _ => CommentDisplayMode.ShowInBalloons
            };
        }
    }

    /// <summary>
    /// Translates the app's redline styles into Aspose.Words revision colours, effects and bar
    /// positions. Values outside the switches throw ArgumentOutOfRangeException.
    /// </summary>
    internal static class RedlineTextStyleExtensions
    {
        /// <summary>
        /// Text colour wins. When it is null or maps to Auto, the highlight colour is used, so a
        /// style with only a highlight still gets that colour, and a style with neither yields
        /// Auto.
        /// </summary>
        internal static RevisionColor ToAsposeColour(this RedlineTextStyle textStyle)
        {
            var textColor = textStyle.TextColor.ToAsposeColour();
            return textColor == RevisionColor.Auto ? textStyle.HighlightColour.ToAsposeColour() : textColor;
        }

        /// <summary>
        /// Null maps to Auto. Otherwise the colour is first reduced by ToTextPaletteColor, and each
        /// palette entry maps to the revision colour of the same name.
        /// </summary>
        internal static RevisionColor ToAsposeColour(this Color? color)
        {
            if (color == null)
            {
                return RevisionColor.Auto;
            }

            switch (color.Value.ToTextPaletteColor())
            {
                case TextColorPalette.Auto:
                    return RevisionColor.Auto;
                case TextColorPalette.Black:
                    return RevisionColor.Black;
                case TextColorPalette.Blue:
                    return RevisionColor.Blue;
                case TextColorPalette.White:
                    return RevisionColor.White;
                case TextColorPalette.BrightGreen:
                    return RevisionColor.BrightGreen;
                case TextColorPalette.Teal:
                    return RevisionColor.Teal;
                case TextColorPalette.Turquoise:
                    return RevisionColor.Turquoise;
                case TextColorPalette.DarkYellow:
                    return RevisionColor.DarkYellow;
                case TextColorPalette.Violet:
                    return RevisionColor.Violet;
                case TextColorPalette.Red:
                    return RevisionColor.Red;
                case TextColorPalette.Yellow:
                    return RevisionColor.Yellow;
                case TextColorPalette.Gray25:
                    return RevisionColor.Gray25;
                case TextColorPalette.Gray50:
                    return RevisionColor.Gray50;
                case TextColorPalette.Pink:
                    return RevisionColor.Pink;
                case TextColorPalette.Green:
                    return RevisionColor.Green;
                case TextColorPalette.DarkRed:
                    return RevisionColor.DarkRed;
                case TextColorPalette.DarkBlue:
                    return RevisionColor.DarkBlue;
                default:
                    throw new ArgumentOutOfRangeException(nameof(color), color, null);
            }
        }

        /// <summary>
        /// A style with no decoration gets the Color effect, so that revision is marked by colour
        /// alone.
        /// </summary>
        internal static RevisionTextEffect ToAsposeEffect(this RedlineTextStyle style)
        {
            switch (style.ToSimpleTextDecoration())
            {
                case SimpleTextDecoration.None:
                    return RevisionTextEffect.Color;
                case SimpleTextDecoration.Bold:
                    return RevisionTextEffect.Bold;
                case SimpleTextDecoration.Italic:
                    return RevisionTextEffect.Italic;
                case SimpleTextDecoration.Underline:
                    return RevisionTextEffect.Underline;
                case SimpleTextDecoration.Strikethrough:
                    return RevisionTextEffect.StrikeThrough;
                case SimpleTextDecoration.DoubleUnderline:
                    return RevisionTextEffect.DoubleUnderline;
                case SimpleTextDecoration.DoubleStrikethrough:
                    return RevisionTextEffect.DoubleStrikeThrough;
                default:
                    throw new ArgumentOutOfRangeException(nameof(style), style, "");
            }
        }

        /// <summary>
        /// Gives the side for revision bars. None maps to None, which matches the bars being
        /// switched off in ApplyRedlineSettingsToDoc.
        /// </summary>
        internal static HorizontalAlignment ToAsposeAlignment(this WordMarkupRevisedLineMark wdMark)
        {
            switch (wdMark)
            {
                case WordMarkupRevisedLineMark.None:
                    return HorizontalAlignment.None; 
                case WordMarkupRevisedLineMark.Left:
                    return HorizontalAlignment.Left;
                case WordMarkupRevisedLineMark.Right:
                    return HorizontalAlignment.Right;
                default:
                    throw new ArgumentOutOfRangeException(nameof(wdMark), wdMark, null);
            }
        }
    }
}
