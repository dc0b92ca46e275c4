/*
 * Produces the two PDFs shown in a redline view after a docx comparison. Run takes the source
 * paths from the comparison response and handles each side on its own. A side reuses its already
 * prepared PDF when OriginalPdf finds one; otherwise the runners service converts that side's
 * source to PDF. Both sides are awaited together, and the result records which sides were reused
 * and whether Word comments were kept.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.CompareRunner;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.DocumentPreparation;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Docx.Compare.Config;
using Lornetec.Dms.InputFile;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.ComparisonExecution.Tasks
{
    public sealed class RedlineViewDocumentsTask
    {
        private readonly PreprocessedComparisonContext context;
        private readonly CancellationToken cancellationToken;
        private readonly IRunnersService runnersService;
        private readonly IDesktopSettingsProvider desktopSettingsProvider;

        public RedlineViewDocumentsTask(PreprocessedComparisonContext context, CancellationToken cancellationToken, IRunnersService runnersService, IDesktopSettingsProvider desktopSettingsProvider)
        {
            this.context = context;
            this.cancellationToken = cancellationToken;
            this.runnersService = runnersService;
            this.desktopSettingsProvider = desktopSettingsProvider;
        }

        public async Task<RedlineViewDocuments> Run(DocxCompareResponse compared)
        {
            // Checks for cancellation before any conversion starts.
            cancellationToken.ThrowIfCancellationRequested();

            // A response without both source paths cannot be shown in a view, so it throws here
            // instead of converting only one side.
            var original = compared.LeftSourcePath ?? throw new NotSupportedException("This redline was not compared for its view");
            var modified = compared.RightSourcePath ?? throw new NotSupportedException("This redline was not compared for its view");

            var showComments = context.Settings.PreserveWordCommentsInPdfConversion;
            var left = OriginalPdf(context, desktopSettingsProvider.FreeTextFont, context.LeftInput, context.Left);
            var right = OriginalPdf(context, desktopSettingsProvider.FreeTextFont, context.RightInput, context.Right);

            // A reused PDF is wrapped in a completed task so both sides are awaited the same way;
            // only the sides that need it are converted, and those conversions run concurrently.
            var from = left is null ? Convert(original, showComments) : Task.FromResult(left);
            var to = right is null ? Convert(modified, showComments) : Task.FromResult(right);
            await Task.WhenAll(from, to).ConfigureAwait(false);

            // The two flags tell the view which sides are the prepared input PDFs rather than
            // converted output.
            return new RedlineViewDocuments(await from.ConfigureAwait(false), await to.ConfigureAwait(false), left is not null, right is not null, showComments);
        }

        /// <summary>
        /// Returns the prepared PDF path only when three things hold: the docx config for this
        /// context is in FromPdf mode, the input's original file name has a PDF extension, and the
        /// prepared file is a ValidatedFileWithMetadata. Otherwise it returns null, and Run
        /// converts that side instead.
        /// </summary>
        internal static FilePath? OriginalPdf(PreprocessedComparisonContext context, string freeTextFont, IInputFile input, ICompareFile prepared)
        {
            var docxConfig = DocxRevisionTask.BuildDocxConfig(context, freeTextFont);
            if (docxConfig.DocxCompareCompatibilityMode is not DocxCompareCompatibilityMode.FromPdf) return null;
            if (!input.OriginalFileName.Extension.IsPdf()) return null;
            return (prepared as ValidatedFileWithMetadata)?.PreparedPdfPath;
        }

        /// <summary>
        /// Sends one PDF conversion request, tagged with the context id, to the runners service,
        /// passes on the task's cancellation token and returns the output path from the response.
        /// </summary>
        private async Task<FilePath> Convert(FilePath source, bool showComments)
        {
            var request = new ConversionRequest(context.Id)
            {
                OriginalFilePath = source,
                TargetExtension = FileExtension.Pdf,
                PreserveWordCommentsInPdfConversion = showComments,
            };

            var converted = await runnersService
                .RunAsync<ConversionResponse>(request, cancellationToken)
                .ConfigureAwait(false);

            return converted.OutputFilePath;
        }

        public delegate RedlineViewDocumentsTask Factory(PreprocessedComparisonContext context, CancellationToken cancellationToken);
    }
}
