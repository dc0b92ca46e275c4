namespace ElraVan.WebHost.ComparisonViewer.Transport
{
    /// <summary>
    /// Link set for the side-by-side view, one link per resource the viewer loads.
    /// </summary>
    public class SideBySideViewLinks
    {
        string data;
        string scrollMap;
        string original;
        string modified;

        /// <summary>
        /// Link to load the comparison result data for side-by-side viewing.
        /// </summary>
        public string Data
        {
            get { return data; }
            set { data = value; }
        }

        /// <summary>
        /// Link to load the scroll map for side-by-side viewing.
        /// </summary>
        public string ScrollMap
        {
            get { return scrollMap; }
            set { scrollMap = value; }
        }

        /// <summary>
        /// Link to load the original document for side-by-side viewing.
        /// </summary>
        public string Original
        {
            get { return original; }
            set { original = value; }
        }

        /// <summary>
        /// Link to load the modified document for side-by-side viewing.
        /// </summary>
        public string Modified
        {
            get { return modified; }
            set { modified = value; }
        }

        /// <summary>
        /// Only Data and ScrollMap start empty; Original and Modified stay null until assigned, so
        /// readers must allow for null on those two.
        /// </summary>
        public SideBySideViewLinks()
        {
            data = "";
            scrollMap = "";
        }
    }
}
