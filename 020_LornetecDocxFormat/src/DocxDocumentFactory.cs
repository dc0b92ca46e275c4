/*
 * Opens DOCX documents through DocxDocument.Open, using options and a diagnostics observer fixed
 * at construction. Options passed to Open take precedence over the stored ones, and the observer
 * overload is chosen only when an observer was supplied.
 */
using Lornetec.Opc;

namespace Lornetec.Docx.Format
{
    internal sealed class DocxDocumentFactory : IDocxDocumentFactory
    {
        private readonly DocxOpenOptions _options;
        private readonly IOpcDiagnosticsObserver _observer;

        /// <summary>
        /// Uses default options and no observer.
        /// </summary>
        internal DocxDocumentFactory()
            : this(new DocxOpenOptions(), null)
        {
        }

        internal DocxDocumentFactory(DocxOpenOptions options, IOpcDiagnosticsObserver observer)
        {
            _options = options;
            _observer = observer;
        }

        public DocxDocument Open(string filename, bool isEditable = true, DocxOpenOptions options = null)
        {
            if (_observer != null)
                return DocxDocument.Open(filename, isEditable, options ?? _options, _observer);

            return DocxDocument.Open(filename, isEditable, options ?? _options);
        }
    }
}
