/*
 * Saves one exported file into NetDocuments through NetDocsService.SaveAs, optionally suggesting a
 * starting folder. When the options carry input files, the initial directory policy picks the
 * older (left) or newer (right) input. If that input is a NetDocuments descriptor, its location is
 * looked up through NetDocsPathResolver; otherwise the directory passed is null.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Culture;
using Lornetec.Dms.InputFile;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;

#pragma warning disable IDE0130
namespace Lornetec.Dms.NetDocuments.Adapters
#pragma warning restore IDE0130
{
    public class NetDocumentsOutputExporter : IOutputExporter
    {
        private readonly NetDocsService netDocsService;
        private readonly NetDocsPathResolver netDocsPathResolver;

        public NetDocumentsOutputExporter(
            NetDocsService netDocsService,
            NetDocsPathResolver netDocsPathResolver)
        {
            this.netDocsService = netDocsService;
            this.netDocsPathResolver = netDocsPathResolver;
        }

        public string Label => Lornetec.Culture.Export.Exporter_NetDocuments_File_Label;

        public string RibbonLabel => Shared.NetDocuments;

        public ExporterId Id => ExporterId.NetDocumentsFile;

        /// <summary>
        /// Unlike the attachment exporters, pptx is also accepted; a fresh list is built on every
        /// read.
        /// </summary>
        public IList<string> SupportedExtensions
        {
            get
            {
                return new List<string>
                {
                    FileExtension.pdf.Name(),
                    FileExtension.docx.Name(),
                    FileExtension.xlsx.Name(),
                    FileExtension.pptx.Name()
                };
            }
        }

        public ExporterResult Export(ExportTarget[] files, ExporterOptions options = null)
        {
            Assert.That(files.Length == 1, Messages.Error_SingleFileExporter);

            var file = files.First();
            // Stays null when options or InputFiles are missing, so SaveAs can receive null here.
            string initialDirectory = null;
            if (options != null)
            {
                if (options.InputFiles.HasValue)
                {
                    initialDirectory = GetExportInitialDirectory(options.ExportInitialDirectoryPolicy, options.InputFiles.Value);
                }
            }
#pragma warning disable CS8604 // Possible null reference argument.
            netDocsService.SaveAs((string)file.Source, file.ExportName.WithoutExt, initialDirectory);
#pragma warning restore CS8604 // Possible null reference argument.

            return new ExporterResult(true, Messages.Exporter_NetDocuments_Success);
        }

        /// <summary>
        /// Each guarded case matches only when the chosen side is a NetDocsFileDescriptor;
        /// otherwise control reaches default. For example, policy Newer with a right file from
        /// another source returns null, just as policy None does.
        /// </summary>
        private string GetExportInitialDirectory(ExportInitialDirectoryPolicy policy, (IInputFile Left, IInputFile Right) InputFiles)
        {
            switch (policy)
            {
                case ExportInitialDirectoryPolicy.Older when InputFiles.Left is NetDocsFileDescriptor leftFile:
                    // Blocks the calling thread until the location lookup finishes; GetResult
                    // surfaces the lookup's exception directly, and Export does not catch it.
                    return netDocsPathResolver.GetFileLocationAsync(leftFile).ConfigureAwait(false).GetAwaiter().GetResult();

                case ExportInitialDirectoryPolicy.Newer when InputFiles.Right is NetDocsFileDescriptor rightFile:
                    return netDocsPathResolver.GetFileLocationAsync(rightFile).ConfigureAwait(false).GetAwaiter().GetResult();

                case ExportInitialDirectoryPolicy.None:
                default:
                    return null;
            }
        }

        public bool SupportsMultiple => false;

        public bool IsIntegrationExporter => true;

        public string ActionLabel => Shared.Upload;

        public int FilePathMaxCharacterLimit => NetDocumentsConstants.FilenameCharacterLimit;
    }
}
