using System.Collections.Generic;

namespace ElraVan.WebHost.ComparisonViewer.Transport
{
    /// <summary>
    /// Request to run a next-step action for one category with the chosen options and config
    /// values.
    /// </summary>
    public class TriggerNextStepRequest
    {
        string categoryId;
        private List<string> optionIds;
        /// <summary>
        /// Option lists are matched by index, so OptionIds, OptionFileExtensions and
        /// OptionFileNames must keep the same length and order.
        /// </summary>
        private List<string> optionFileExtensions;
        private List<string> optionFileNames;
        private List<string> configItemIds;
        /// <summary>
        /// ConfigItemValues matches ConfigItemIds by index; for example, the value at index 2
        /// belongs to the id at index 2.
        /// </summary>
        private List<string> configItemValues;
        bool zipOutput;

        /// <summary>
        /// The category whose action is being triggered.
        /// </summary>
        public string CategoryId
        {
            get { return categoryId; }
            set { categoryId = value; }
        }

        /// <summary>
        /// The selected option IDs.
        /// </summary>
        public List<string> OptionIds
        {
            get { return optionIds; }
            set { optionIds = value; }
        }

        /// <summary>
        /// The file extensions of the selected options, parallel to OptionIds.
        /// </summary>
        public List<string> OptionFileExtensions
        {
            get { return optionFileExtensions; }
            set { optionFileExtensions = value; }
        }

        /// <summary>
        /// The file names of the selected options, parallel to OptionIds and OptionFileExtensions.
        /// </summary>
        public List<string> OptionFileNames
        {
            get { return optionFileNames; }
            set { optionFileNames = value; }
        }

        /// <summary>
        /// IDs of config items that need confirming.
        /// </summary>
        public List<string> ConfigItemIds
        {
            get { return configItemIds; }
            set { configItemIds = value; }
        }

        /// <summary>
        /// The value of each config item, parallel to ConfigItemIds.
        /// </summary>
        public List<string> ConfigItemValues
        {
            get { return configItemValues; }
            set { configItemValues = value; }
        }

        /// <summary>
        /// Whether the outputs are zipped.
        /// </summary>
        public bool ZipOutput
        {
            get { return zipOutput; }
            set { zipOutput = value; }
        }

        /// <summary>
        /// Every list starts empty instead of null, so a request with no options or config items
        /// can be iterated without null checks. ZipOutput defaults to false.
        /// </summary>
        public TriggerNextStepRequest()
        {
            categoryId = "";
            optionIds = new List<string>();
            optionFileExtensions = new List<string>();
            optionFileNames = new List<string>();
            configItemIds = new List<string>();
            configItemValues = new List<string>();
        }
    }
}
