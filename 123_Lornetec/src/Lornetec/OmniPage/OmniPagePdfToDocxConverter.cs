/*
 * Converts a scanned PDF to DOCX in two stages: OmniPage OCR writes a searchable PDF to a
 * temporary file, and the PDF tuner then turns that file into the DOCX. The engine is activated
 * before each OCR run, and OCR uses preprocessing settings loaded from the preprocess
 * configuration file. Cancellation is checked inside OmniPage progress events to stop processing,
 * and checked again once processing returns.
 */
using System;
using System.IO;
using System.Threading;
using Lornetec.Docx.Common;
using Lornetec.PDF.Tuner;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Files;
using log4net;
using OmniPageCSDK.ArgTypes;
using OmniPageCSDK.Objects;

namespace Lornetec.OmniPage
{
    [ThreadSafe]
    public class OmniPagePdfToDocxConverter : IPdfToDocxConverter, IPdfOcrProvider
    {

        private readonly OmniPageEngine _engine;
        private readonly PdfTuner _tuner;
        private readonly ITempFileFactory _tempFiles;
        private static readonly ILog _Log = LogManager.GetLogger(typeof(OmniPagePdfToDocxConverter));


        public OmniPagePdfToDocxConverter(
            OmniPageEngine engine, 
            PdfTuner.Factory pdfTunerFactory,
            ITempFileFactory tempFiles)
        {
            _engine = engine;
            _tempFiles = tempFiles;
           
            // One tuner with a default config is built per converter and reused for every
            // conversion.
            this._tuner = pdfTunerFactory(new TunerConfig());

        }

        public void Convert(FilePath scannedPdf, FilePath docx, OmniPagePresets? preset = null, CancellationToken cancellationToken = default)
        {
            _Log.Info("Converting File to Docx using Tungsten backend");
            // The temp name is the input name without its extension plus -ocr.pdf; for example,
            // scan.pdf gives scan-ocr.pdf.
            FilePath preprocessed = _tempFiles.FromFileName(scannedPdf.Name.WithoutExt + "-ocr.pdf").FilePath;
            ConvertFileToSearchablePdf(
                scannedPdf,
                preprocessed,
                cancellationToken
            );

            _tuner.ConvertFileToDocx(
                (string)preprocessed,
                (string)docx,
                stripLineNumbers: false,
                cancellationToken
            );


        }

        public void ConvertFileToSearchablePdf(FilePath scannedPdf, FilePath searchablePdf, CancellationToken cancellationToken)
        {

            // Returns at once after the first successful activation, and rethrows any cached
            // activation failure before OCR starts.
            _engine.Activate();
            void Handler(object s, ProcessEventArgs e)
            {
                _Log.Info($"Received progress event: {e.FileName}");
                if (cancellationToken.IsCancellationRequested)
                {
                    _Log.Info("OCR interrupted");
                    // Setting Continue to false asks OmniPage to stop the current processing run.
                    e.Continue = false;
                }
            }
            using (var settings = new SettingCollection())
            {
                OmniPageEngine.InitPreprocessSettings(settings);
                settings.ProcessEvent += Handler;
                settings.ProcessPages((string)searchablePdf, new[] { (string)scannedPdf });
                // Throws OperationCanceledException whether the handler stopped processing or the
                // token was cancelled after processing returned.
                cancellationToken.ThrowIfCancellationRequested();
            }


        }

        private static void TheEvent(object sender, ProgressEventArgs e)
        {
            Console.WriteLine($"Processing {e.Monitor.Percent}%");
        }

        /// <summary>
        /// Entry point for IPdfToDocxConverter. The stripLineNumbers argument is not passed on,
        /// because Convert always gives the tuner false.
        /// </summary>
        public void ConvertFileToDocx(string originalFilePath, string outputFilePath, bool stripLineNumbers = false, CancellationToken cancellationToken = default)
        {
            Convert(
                scannedPdf: (FilePath)originalFilePath, 
                docx: (FilePath)outputFilePath,
                cancellationToken: cancellationToken,
                preset: null);
        }
    }

}
