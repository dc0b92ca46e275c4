using System;
using System.Threading;
using Aspose.Words;
using Aspose.Words.Loading;
using Aspose.Words.Saving;
using Lornetec.Utilities.NetStandard.Extensions;
using Document = Aspose.Words.Document;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Utilities.NetStandard.Logging;
using FilePath = Lornetec.Utilities.NetStandard.Files.FilePath;
using Lornetec.Aspose.Words;

namespace Lornetec.Docx.Compare.TextOnly.Transform
{
    /// <summary>
    /// Convert the provided file to .docx, inline headers, footers, footnotes, and endnotes as main body paragraphs
    /// and Save out to a temporary location as a .docx file, returning its path.
    /// The file at the provided path is not modified.
    /// </summary>
    internal class TextOnlyTransformer
    {
        readonly WordsActivator wordsActivator;
        readonly ITempFileFactory tempFileFactory;

        public TextOnlyTransformer(WordsActivator activator, ITempFileFactory tempFileFactory)
        {
            this.wordsActivator = activator;
            this.tempFileFactory = tempFileFactory;
        }

        /// <summary>
        /// Loads the provided file, invokes the transformations and returns the path to the file that
        /// has been modified.
        /// </summary>
        public FilePath Transform(
            FilePath filePath, CancellationToken? cancellationToken = null)
        {
            // Activation runs before the Document is built, ahead of any other library call.
            wordsActivator.Activate();

            cancellationToken?.ThrowIfCancellationRequested();
            var loadOptions = cancellationToken.HasValue
                ? new LoadOptions { ProgressCallback = new OperationInterruptCallback(cancellationToken.Value) }
                : null;
            // Loading reads from filePath and the result is saved elsewhere, so the source file
            // itself is never written.
            var doc = new Document(filePath, loadOptions);
            if (cancellationToken.HasValue)
            {
                // The same token also interrupts layout, which UpdatePageLayout and the
                // LayoutCollector lookups rely on.
                doc.LayoutOptions.Callback = new OperationInterruptCallback(cancellationToken.Value);
            }
            // Layout is built here so that page indexes exist before any transform asks for them.
            doc.UpdatePageLayout();
            
            cancellationToken?.ThrowIfCancellationRequested();
            // Endnotes and footnotes are inlined before headers and footers, so the page lookups
            // also see the paragraphs those steps add.
            EndnotesTransform.InlineEndnotes(doc);
            
            cancellationToken?.ThrowIfCancellationRequested();
            FootnotesTransform.InlineFootnotes(doc);
            
            cancellationToken?.ThrowIfCancellationRequested();
            HeaderFooterTransform.InlineHeadersAndFooters(doc);
            
            cancellationToken?.ThrowIfCancellationRequested();
            // The output keeps the input's name with a .docx extension and lives in a temporary
            // location.
            var outputPath = tempFileFactory.FromFileName(filePath.Name.WithExtension(FileExtension.Docx)).FilePath;
            var saveOptions = cancellationToken.HasValue
                ? new OoxmlSaveOptions { ProgressCallback = new OperationInterruptCallback(cancellationToken.Value) }
                : null;
            // Save runs without options when no token was given.
            if (saveOptions != null)
            {
                doc.Save(outputPath, saveOptions);
            }
            else
            {
                doc.Save(outputPath);
            }

            return outputPath;
        }
    }
}
