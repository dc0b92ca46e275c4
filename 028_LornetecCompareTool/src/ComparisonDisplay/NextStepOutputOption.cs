#nullable enable
using System.Collections.Generic;
using Lornetec.FrontendBundle;

namespace Lornetec.CompareTool.ComparisonDisplay
{
    /// <inheritdoc/>
    public record NextStepOutputOption : INextStepOutputItem
    {
        /// <inheritdoc/>
        public bool? Disabled { get; set; }
        /// <inheritdoc/>
        public string? DisabledMessage { get; set; }
        /// <inheritdoc/>
        public double? MaxFileNameLength { get; set; }
        /// <inheritdoc/>
        public string? Id { get; set; }
        /// <inheritdoc/>
        public string? Label { get; set; }
        /// <inheritdoc/>
        public bool? DefaultSelected { get; set; }
        /// <inheritdoc/>
        public List<ENextStepOutputExtension>? AvailableFileExtensions { get; set; }
        /// <inheritdoc/>
        public ENextStepOutputExtension DefaultExtension { get; set; }
        /// <inheritdoc/>
        public string? DefaultFileName { get; set; }
        /// <inheritdoc/>
        public ENextStepOutputGroup Group { get; set; }
        /// <inheritdoc/>
        public List<INextStepOutputConfigItem>? ConfigItems { get; set; }
    }
}
