/*
 * Plain settable data object implementing INextStepOutputConfigItem that describes one
 * configurable value: id, labels, default, group, selectable choices and visibility conditions.
 */
using System.Collections.Generic;
using ElraVan.WebHost;

namespace Lornetec.CompareTool.Exporters
{
    public class NextStepOutputConfigItem : INextStepOutputConfigItem
    {
        /// <summary>
        /// Strings and the choice list start empty; InfoLabel and VisibilityConditions stay null
        /// until set.
        /// </summary>
        public NextStepOutputConfigItem()
        {
            DefaultValue = string.Empty;
            Id = string.Empty;
            Label = string.Empty;
            SelectItems = new List<INextStepSelectionItem>();
        }

        public string DefaultValue { get; set; }

        public ENextStepOutputGroup Group { get; set; }

        public string Id { get; set; }

        public string InfoLabel { get; set; }

        public string Label { get; set; }

        public List<INextStepSelectionItem> SelectItems { get; set; }

        public List<INextStepVisibilityCondition> VisibilityConditions { get; set; }
    }
}
