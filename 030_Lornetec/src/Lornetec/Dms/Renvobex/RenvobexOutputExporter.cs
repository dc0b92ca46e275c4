/*
 * Exports a single output file to the DMS by calling the shared service's SaveAs with the file's
 * source plus the initial-directory policy and input files from the options. Only pdf, docx, xlsx
 * and pptx are listed as supported. Success is reported once SaveAs returns.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Culture;
using Lornetec.Utilities.NetStandard.Diagnostics;

namespace Lornetec.Dms.Renvobex {
    public class RenvobexOutputExporter : IOutputExporter {
        private readonly RenvobexService _renvobexService;

        public RenvobexOutputExporter(RenvobexService renvobexService) {
            _renvobexService = renvobexService;
        }

        public string Label => Lornetec.Culture.Export.Exporter_Renvobex_Label;

        public string RibbonLabel => Shared.Renvobex;

        public bool IsIntegrationExporter => true;

        public ExporterId Id => ExporterId.Renvobex;

        /// <summary>
        /// A new list is built on every read, so changes made by a caller do not affect later
        /// reads.
        /// </summary>
        public IList<string> SupportedExtensions => new List<string> {
            "pdf", "docx", "xlsx", "pptx"
        };

        public ExporterResult Export(Utilities.NetStandard.Files.ExportTarget[] files, ExporterOptions options = null) {
            // Fails unless exactly one target is passed, which matches SupportsMultiple being
            // false.
            Assert.That(files.Length == 1, Messages.Error_SingleFileExporter);
            Utilities.NetStandard.Files.ExportTarget file = files.First();

            // When options is null, null is passed for both the policy and the input files.
            _renvobexService.SaveAs(file.Source, options?.ExportInitialDirectoryPolicy, options?.InputFiles);

            return new ExporterResult(true, Messages.Exporter_Renvobex_Success);
        }

        public bool SupportsMultiple => false;

        public string ActionLabel => Shared.Upload;

        public int FilePathMaxCharacterLimit => 255;
    }
}
