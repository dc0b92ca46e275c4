/*
 * Serves three redline requests: building a redline base docx from a revision file, generating a
 * redline from an existing base, and generating the full redline directly from a revision file.
 * The last two delegate to the injected generator and copy its base path, redline path and
 * revised-line status into the response. The base request instead uses the static generator entry
 * point and saves its model to a temp file.
 */
using System.Threading;
using Lornetec.CompareRunner.Messages;
using Lornetec.Docx.Redline;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareRunner.PDFCompare
{
    public class DocxRedlineRequestHandler
    {
        private readonly RedlineGenerator redlineGenerator;
        private readonly ITempFileFactory tempFileFactory;

        public DocxRedlineRequestHandler(RedlineGenerator redlineGenerator, ITempFileFactory tempFileFactory)
        {
            this.redlineGenerator = redlineGenerator;
            this.tempFileFactory = tempFileFactory;
        }
        
        public DocxRedlineBaseResponse HandleDocxRedlineBaseRequest(
            DocxRedlineBaseRequest request,
            CancellationToken? cancellationToken)
        {
            // The model is disposable, and the using declaration releases it when the method
            // returns, after Save has written it.
            using var redlineBaseModel = RedlineGenerator.GenerateRedlineBase(
                request.DocxRevisionFilePath,
                request.RedlineSettings);

            // Checked after generation and before saving, so a cancelled request writes no base
            // file.
            cancellationToken?.ThrowIfCancellationRequested();

            // The file name is fixed, and the temp factory supplies the location.
            var redlineBasePath = tempFileFactory.FromFileName("redline-base.docx").FilePath;

            redlineBaseModel.Save(redlineBasePath);

            return new DocxRedlineBaseResponse(request) { RedlineBaseFilePath = redlineBasePath };
        }

        public DocxRedlineResponse HandleDocxRedlineFromBaseRequest(
            DocxRedlineFromBaseRequest request,
            CancellationToken? cancellationToken)
        {
            var redlineFromBaseResult = redlineGenerator.GenerateRedlineFromBase(
                request.DocxRedlineBase,
                request.RedlineSettings,
                cancellationToken);

            return new DocxRedlineResponse(request)
            {
                RedlineBaseFilePath = redlineFromBaseResult.RedlineBasePath,
                RedlineFilePath = redlineFromBaseResult.RedlinePath,
                RevisedLineStatus = redlineFromBaseResult.RevisedLineStatus
            };
        }

        public DocxRedlineResponse HandleDocxRedlineRequest(
            DocxRedlineRequest request,
            CancellationToken? cancellationToken)
        {
            var redlineResult = redlineGenerator.GenerateRedline(
                request.DocxRevisionFilePath,
                request.RedlineSettings,
                cancellationToken);

            return new DocxRedlineResponse(request)
            {
                RedlineBaseFilePath = redlineResult.RedlineBasePath,
                RedlineFilePath = redlineResult.RedlinePath,
                RevisedLineStatus = redlineResult.RevisedLineStatus
            };
        }
    }
}
