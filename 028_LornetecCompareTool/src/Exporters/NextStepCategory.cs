/*
 * Holds the settings of one next-step category as a plain mutable object that implements
 * INextStepCategory. Each property reads and writes its own private field with no checks or side
 * effects, so a value set by a caller is returned unchanged. The constructor gives the only
 * non-default starting values; every other field keeps the language default until assigned.
 */
using System.Collections.Generic;
using ElraVan.WebHost;

namespace Lornetec.CompareTool.Exporters
{
    public class NextStepCategory : INextStepCategory
    {
        private string _actionLabel;
        private List<INextStepOutputConfigItem> _configItems;
        private bool _defaultZipped;
        private ENextStepCategoryIcon _icon;
        private string _id;
        private string _infoLink;
        private bool _isIntegration;
        private bool _isMultipleSelect;
        private string _label;
        private List<INextStepOutputItem> _outputs;
        private string _ribbonLabel;
        private string _subLabel;

        public string ActionLabel
        {
            get => _actionLabel;
            set => _actionLabel = value;
        }

        /// <summary>
        /// The setter replaces the list created in the constructor, so assigning null here makes
        /// later reads return null; Outputs behaves the same way.
        /// </summary>
        public List<INextStepOutputConfigItem> ConfigItems
        {
            get => _configItems;
            set => _configItems = value;
        }

        public bool DefaultZipped
        {
            get => _defaultZipped;
            set => _defaultZipped = value;
        }

        public ENextStepCategoryIcon Icon
        {
            get => _icon;
            set => _icon = value;
        }

        public string Id
        {
            get => _id;
            set => _id = value;
        }

        public string InfoLink
        {
            get => _infoLink;
            set => _infoLink = value;
        }

        public bool IsIntegration
        {
            get => _isIntegration;
            set => _isIntegration = value;
        }

        public bool IsMultipleSelect
        {
            get => _isMultipleSelect;
            set => _isMultipleSelect = value;
        }

        public string Label
        {
            get => _label;
            set => _label = value;
        }

        public List<INextStepOutputItem> Outputs
        {
            get => _outputs;
            set => _outputs = value;
        }

        public string RibbonLabel
        {
            get => _ribbonLabel;
            set => _ribbonLabel = value;
        }

        public string SubLabel
        {
            get => _subLabel;
            set => _subLabel = value;
        }

        /// <summary>
        /// Starts both lists empty and Id and Label as empty strings; the other strings stay null,
        /// the bools false and Icon at its enum default.
        /// </summary>
        public NextStepCategory()
        {
            _configItems = new List<INextStepOutputConfigItem>();
            _id = "";
            _label = "";
            _outputs = new List<INextStepOutputItem>();
        }
    }
}
