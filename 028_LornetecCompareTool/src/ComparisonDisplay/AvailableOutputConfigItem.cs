/*
 * Mutable data records implementing the frontend bundle's next-step interfaces; an output config
 * item holds its choices and visibility conditions in lists typed by interface, so these records
 * or other implementations fit.
 */
using System.Collections.Generic;
using Lornetec.FrontendBundle;

namespace Lornetec.CompareTool.ComparisonDisplay
{
    public record NextStepSelectionItem : INextStepSelectionItem
    {
        /// <summary>
        /// Starts null despite the non-nullable type; callers must assign it.
        /// </summary>
        public string Label { get; set; } = null!;
        public string Value { get; set; } = null!;
    }

    public record NextStepVisibilityCondition : INextStepVisibilityCondition
    {
        public string ItemId { get; set; } = null!;
        public string ItemValue { get; set; } = null!;
        public ENextStepVisibilityConditionKind Kind { get; set; }
    }

    public record NextStepOutputConfigItem : INextStepOutputConfigItem
    {
        public string DefaultValue { get; set; } = null!;
        public ENextStepOutputGroup Group { get; set; }
        public string Id { get; set; } = null!;
        public string InfoLabel { get; set; } = null!;
        public string Label { get; set; } = null!;
        /// <summary>
        /// Starts empty, not null; record equality compares this list by reference, not by
        /// contents.
        /// </summary>
        public List<INextStepSelectionItem> SelectItems { get; set; } = [];
        public List<INextStepVisibilityCondition> VisibilityConditions { get; set; } = [];
    }
}
