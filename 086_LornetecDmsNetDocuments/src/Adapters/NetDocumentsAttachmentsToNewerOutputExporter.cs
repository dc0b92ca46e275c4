/*
 * Uploads one exported file as an attachment to the NetDocuments document behind the right-hand,
 * newer input file. Export checks that the options carry that input, requires it to be a
 * NetDocsFileDescriptor, and hands its DocumentId with the exported file to
 * NetDocsService.SaveAsAttachmentFor.
 */
using System;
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
    public class NetDocumentsAttachmentsToNewerOutputExporter : IOutputExporter
    {
        private readonly NetDocsService netDocsService;

        public NetDocumentsAttachmentsToNewerOutputExporter(NetDocsService netDocsService)
            => this.netDocsService = netDocsService;

        public string Label => Lornetec.Culture.Export.Exporter_NetDocuments_AttachmentToNewer_Label;

        public string RibbonLabel => Lornetec.Culture.Export.Exporter_NetDocuments_AttachmentToNewer_RibbonLabel;

        public ExporterId Id => ExporterId.NetDocumentsAttachmentToNewer;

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
            Assert.That(files.Length == 1, Messages.Error_SingleFileExporter);

            var file = files.First();
            // Precondition: options must be non-null, InputFiles must have a value, and its second
            // item, the right file, must be set; the left file is never consulted.
            Assert.That(
                options?.InputFiles.HasValue == true && options.InputFiles.Value.Item2 != null,
                "Right input file is required.");

            // The null-forgiving operators rely on the condition asserted just above.
            var rightFile = options!.InputFiles!.Value.Item2;
            // A right file from any other source carries no NetDocuments document id, so it is
            // rejected with InvalidOperationException.
            if (rightFile is not NetDocsFileDescriptor netDocsFile)
            {
                throw new InvalidOperationException("Right input file must be a NetDocsFileDescriptor.");
            }

            // The upload opens its result unless this runs as a background job: a null or false
            // IsBackgroundJob gives true, and only true gives false.
            var openAfterUpload = options.IsBackgroundJob != true;
            netDocsService.SaveAsAttachmentFor(
                netDocsFile.DocumentId,
                (string)file.Source,
                file.ExportName.WithoutExt,
                openAfterUpload);

            return new ExporterResult(true, Messages.Exporter_NetDocuments_Success);
        }

        public bool SupportsMultiple => false;

        public bool IsIntegrationExporter => true;

        public string ActionLabel => Shared.Upload;

        public int FilePathMaxCharacterLimit => NetDocumentsConstants.FilenameCharacterLimit;
    }
}
