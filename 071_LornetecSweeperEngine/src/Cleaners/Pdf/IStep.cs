/*
 * A PDF step over a QPdfDoc that can scan or clean; each call also receives the dispatching
 * cleaner and the Config.
 */
using Lornetec.Docx.Processor;
using Lornetec.PDF.Qpdf;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;

namespace Lornetec.Sweeper.Engine.Cleaners.Pdf
{
    internal interface IStep
    {
        void Scan(IDispatchingCleaner cleaner, Config config, QPdfDoc doc, FileScanBuilder report);
        void Clean(IDispatchingCleaner cleaner, Config config, QPdfDoc doc, FileCleaningBuilder report);
    }
}
