/*
 * Copies export targets to the clipboard. The default is a file drop list of copies that carry the
 * resolved export names. When the options ask for it, a single text file is copied as its text
 * content instead. Export picks between the two modes. BuildClipboardPaths makes the named copies
 * through the temp file factory. ClipboardService does the actual clipboard write.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Culture;
using Lornetec.Dms;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.Exporters
{
    public class ClipboardOutputExporter : IOutputExporter
    {
        private readonly ClipboardService _clipboardService;
        private readonly ITempFileFactory _tempFileFactory;

        public ClipboardOutputExporter(ClipboardService clipboardService, ITempFileFactory tempFileFactory)
        {
            _clipboardService = clipboardService;
            _tempFileFactory = tempFileFactory;
        }

        public string Label => Lornetec.Culture.Export.Exporter_Clipboard_Label;

        public string RibbonLabel => Lornetec.Culture.Export.Exporter_Clipboard_RibbonLabel;

        public ExporterId Id => ExporterId.CopyToClipboard;

        /// <summary>
        /// A new list is built on every read, so a caller that changes it does not affect later
        /// reads.
        /// </summary>
        public IList<string> SupportedExtensions => new List<string> { "pdf", "docx", "xlsx", "pptx", "csv", "md" };

        public int FilePathMaxCharacterLimit => 255;

        public ExporterResult Export(ExportTarget[] files, ExporterOptions? options = null)
        {
            // Text mode needs all three conditions: exactly one target, a TXT source, and
            // ClipboardCopyAsText set to true. A null options object therefore means file mode.
            if (files.Length == 1
                && files[0].Source.Extension == FileExtension.TXT
                && options?.ClipboardCopyAsText == true)
            {
                // For text files, copy content directly to clipboard instead of file drop list.
                var content = System.IO.File.ReadAllText(files[0].Source.ToString());
                _clipboardService.CopyToClipboard(content);
                return new ExporterResult(true, Messages.Exporter_Clipboard_TextCopied);
            }

            _clipboardService.CopyToClipboard(BuildClipboardPaths(files, _tempFileFactory));
            return new ExporterResult(true, Messages.Exporter_Clipboard_FilesCopied);
        }

        /// <summary>
        /// Each target's source is copied through the factory under the name that
        /// UniqueFileNameResolver gives it, and the copy's path is what goes on the clipboard, in
        /// the resolver's order.
        /// </summary>
        internal static IReadOnlyList<string> BuildClipboardPaths(IReadOnlyList<ExportTarget> files, ITempFileFactory tempFileFactory)
            => UniqueFileNameResolver.ResolveExportTargets(files).Select(t => tempFileFactory.AsCopyOfExistingFile(t.Source, t.ExportName).FilePath.ToString()).ToList();

        public bool SupportsMultiple => true;

        public bool IsIntegrationExporter => false;

        public string ActionLabel => Lornetec.Culture.Export.Exporter_Clipboard_Copy;
    }
}
