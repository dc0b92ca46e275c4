/*
 * Settable data object implementing INextStepOutputItem that describes one output choice: identity
 * and label, an optional disabled state with message, default selection, file extensions, default
 * file name, group, nested config items and an optional file-name length cap.
 */
using System.Collections.Generic;
using ElraVan.WebHost;

namespace Lornetec.CompareTool.Exporters
{
    public class NextStepOutputOption : INextStepOutputItem
    {
        /// <summary>
        /// Strings and lists start empty; the nullable flags, DisabledMessage and MaxFileNameLength
        /// start null.
        /// </summary>
        public NextStepOutputOption()
        {
            Id = string.Empty;
            Label = string.Empty;
            AvailableFileExtensions = new List<ENextStepOutputExtension>();
            DefaultFileName = string.Empty;
            ConfigItems = new List<INextStepOutputConfigItem>();
        }

        public bool? Disabled { get; set; }

        public string DisabledMessage { get; set; }

        public string Id { get; set; }

        public string Label { get; set; }

        public bool? DefaultSelected { get; set; }

        public ENextStepOutputExtension DefaultExtension { get; set; }

        public List<ENextStepOutputExtension> AvailableFileExtensions { get; set; }

        public ENextStepOutputGroup Group { get; set; }

        public string DefaultFileName { get; set; }

        public List<INextStepOutputConfigItem> ConfigItems { get; set; }

        public double? MaxFileNameLength { get; set; }
    }
}
