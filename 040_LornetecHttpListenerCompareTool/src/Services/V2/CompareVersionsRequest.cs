namespace Lornetec.HttpListener.CompareTool.Services.V2
{
    /// <summary>
    /// Version comparison request (V2 API)
    /// </summary>
    public class CompareVersionsRequest
    {
        private string file;

        private string mode;

        /// <summary>
        /// File identifier (opaque - desktop resolves using configured DMS)
        /// </summary>
        public string File {
            get {
                return file;
            }
            set {
                file = value;
            }
        }

        /// <summary>
        /// Version comparison mode (default: "Latest")
        /// </summary>
        public string Mode {
            get {
                return mode;
            }
            set {
                mode = value;
            }
        }

        /// <summary>
        /// File starts empty and Mode starts as "Latest", so an omitted mode compares against the
        /// latest version.
        /// </summary>
        public CompareVersionsRequest() {
            file = "";
            mode = "Latest";
        }
    }
}
