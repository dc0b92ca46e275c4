/*
 * Sends one export target to a print service, using the asynchronous print call for background
 * jobs and the blocking call otherwise. It accepts PDF only, handles one file per export, and caps
 * file paths at 255 characters.
 */
using System.Collections.Generic;
using Lornetec.CompareTool.ComparisonDisplay;
using Lornetec.Dms;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.Exporters
{
    public class PrintOutputExporter : IOutputExporter
    {
        readonly IPrintService printService;

        public PrintOutputExporter(IPrintService printService)
        {
            this.printService = printService;
        }

        public string Label         => Culture.Export.Exporter_Print_Label;
        public string RibbonLabel   => Culture.Export.Exporter_Print_RibbonLabel;
        public bool IsIntegrationExporter => false;
        public ExporterId Id        => ExporterId.Print;

        /// <summary>
        /// A new list is built on every read, so a caller that edits it does not change what later
        /// reads return.
        /// </summary>
        public IList<string> SupportedExtensions    => new List<string> { "pdf" };
        public ExporterResult Export(ExportTarget[] files, ExporterOptions options = null)
        {
            // Narrows the array to a single target, which matches SupportsMultiple being false.
            var file = ExporterUtils.EnsureSingleFile(files, Culture.Messages.Error_SingleFileExporter);
            // The null-conditional access combined with == true treats null options as a
            // foreground print.
            if (options?.IsBackgroundJob == true)
                printService.PrintAsync(file.Source);
            else
                printService.Print(file.Source);
            return new ExporterResult(true, Culture.Messages.Exporter_Print_Success);
        }

        public bool SupportsMultiple
        {
            get => false;
        }

        public string ActionLabel
        {
            // Reuses Label, so the action text follows the localized print label.
            get => Label;
        }

        /// <summary>
        /// The filepath character limit for the output exporter (using http and serialization) to handle.
        /// If a file path exceeds 255 characters causes some serialization error with a truncated string.
        /// </summary>
        public int FilePathMaxCharacterLimit
        {
            get => 255;
        }
    }
}
