/*
 * Uploads a single exported file to NetDocuments as an attachment through
 * NetDocsService.SaveAsAttachment, then reports success; unlike the version-targeting exporters it
 * ignores the options and the input files.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Culture;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;

#pragma warning disable IDE0130
namespace Lornetec.Dms.NetDocuments.Adapters
#pragma warning restore IDE0130
{
    public class NetDocumentsAttachmentsOutputExporter : IOutputExporter
    {
        private readonly NetDocsService netDocsService;

        public NetDocumentsAttachmentsOutputExporter(
            NetDocsService netDocsService)
        {
            this.netDocsService = netDocsService;
        }

        public string Label => Lornetec.Culture.Export.Exporter_NetDocuments_Attachment_Label;

        public string RibbonLabel => Lornetec.Culture.Export.Exporter_NetDocuments_Attachment_RibbonLabel;

        public ExporterId Id => ExporterId.NetDocumentsAttachment;

        /// <summary>
        /// Builds a new list on each read, so a caller changing it does not affect later reads;
        /// pptx is not offered, unlike the plain NetDocuments exporter.
        /// </summary>
        public IList<string> SupportedExtensions
        {
            get
            {
                return new List<string>
                {
                    FileExtension.pdf.Name(),
                    FileExtension.docx.Name(),
                    FileExtension.xlsx.Name()
                };
            }
        }

        public ExporterResult Export(ExportTarget[] files, ExporterOptions options = null)
        {
            // Exactly one target is expected, matching SupportsMultiple being false.
            Assert.That(files.Length == 1, Messages.Error_SingleFileExporter);

            var file = files.First();
            // Passes the source cast to string and the export name without its extension; the last
            // argument is fixed at false, whereas the version-targeting exporters derive it from
            // IsBackgroundJob.
            netDocsService.SaveAsAttachment((string)file.Source, file.ExportName.WithoutExt, false);

            return new ExporterResult(true, Messages.Exporter_NetDocuments_Success);
        }

        public bool SupportsMultiple => false;

        public bool IsIntegrationExporter => true;

        public string ActionLabel => Shared.Upload;

        public int FilePathMaxCharacterLimit => NetDocumentsConstants.FilenameCharacterLimit;
    }
}
