namespace Lornetec.HttpListener.Services.V2
{
    /// <summary>
    /// Desktop info query response compatible with Microsoft Office add-in
    /// </summary>
    public class DesktopInfoQueryResponse
    {
        private string version;

        /// <summary>
        /// Typed as object so any shape can be sent, such as the default string array or a
        /// structured capabilities object.
        /// </summary>
        private object capabilities;

        private string locale;

        /// <summary>
        /// Desktop app version (e.g., "1.0.0")
        /// </summary>
        public string Version {
            get {
                return version;
            }
            set {
                version = value;
            }
        }

        /// <summary>
        /// Capabilities array
        /// </summary>
        public object Capabilities {
            get {
                return capabilities;
            }
            set {
                capabilities = value;
            }
        }

        /// <summary>
        /// Current locale/language setting
        /// </summary>
        public string Locale {
            get {
                return locale;
            }
            set {
                locale = value;
            }
        }

        public DesktopInfoQueryResponse() {
            version = "";
            // Default is an empty string array, so Capabilities serializes as an empty list when
            // nothing is assigned.
            capabilities = System.Array.Empty<string>();
        }
    }
}
