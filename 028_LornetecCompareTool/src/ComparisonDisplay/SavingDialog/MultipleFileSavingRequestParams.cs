/*
 * Carries the inputs of a multi-file save: the compare file types, the selected exporter id, and a
 * compression option that defaults to CompressionOptions.Files. The values are set once in the
 * constructor and exposed only through getters.
 */
using System.Collections.Generic;

using Lornetec.CompareTool.SettingsUi.QuickCompareSettings;
using Lornetec.Dms;

namespace Lornetec.CompareTool.ComparisonDisplay.SavingDialog
{
    public class MultipleFileSavingRequestParams
    {
        private readonly CompressionOptions compressionOption;
        private readonly IEnumerable<CompareFileType> compareFileTypes;
        private readonly ExporterId selectedExporter;

        public CompressionOptions CompressionOption => compressionOption;

        public IEnumerable<CompareFileType> CompareFileTypes => compareFileTypes;

        public ExporterId SelectedExporter => selectedExporter;

        public MultipleFileSavingRequestParams(IEnumerable<CompareFileType> compareFileTypes,
            ExporterId selectedExporter,
            CompressionOptions compressionOption = CompressionOptions.Files)
        {
            // The sequence is stored as given without being copied, so a lazy sequence is
            // evaluated again each time CompareFileTypes is enumerated.
            this.compareFileTypes = compareFileTypes;
            this.selectedExporter = selectedExporter;
            this.compressionOption = compressionOption;
        }
    }
}
