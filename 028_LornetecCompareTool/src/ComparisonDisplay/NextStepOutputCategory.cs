/*
 * Mutable data record implementing the frontend bundle's next-step category, bundling display
 * labels and an icon with its config items and outputs.
 */
using System.Collections.Generic;
using Lornetec.FrontendBundle;

namespace Lornetec.CompareTool.ComparisonDisplay
{
    public record NextStepOutputCategory : INextStepCategory
    {
        /// <summary>
        /// Strings start null despite non-nullable types; callers must assign them.
        /// </summary>
        public string ActionLabel { get; set; } = null!;
        public ENextStepCategoryIcon Icon { get; set; }
        public string Id { get; set; } = null!;
        public string InfoLink { get; set; } = null!;
        public bool IsMultipleSelect { get; set; }
        public bool IsIntegration { get; set; }
        public string Label { get; set; } = null!;
        public string RibbonLabel { get; set; } = null!;
        public string SubLabel { get; set; } = null!;
        /// <summary>
        /// Lists start empty; record equality compares them by reference.
        /// </summary>
        public List<INextStepOutputConfigItem> ConfigItems { get; set; } = [];
        public bool DefaultZipped { get; set; }
        public List<INextStepOutputItem> Outputs { get; set; } = [];
    }
}
