namespace Lornetec.HttpListener.CompareTool.Services.V2
{
    /// <summary>
    /// Comparison request with v2 navigation metadata support
    /// </summary>
    public class CompareRequest
    {
        /// <summary>
        /// The file pair can arrive in several forms: OlderToken/NewerToken, OlderPath/NewerPath,
        /// the Tokens or Paths arrays, or CompareVersions instead of a newer file. Nothing in this
        /// class checks which form is used or that exactly one is given.
        /// </summary>
        private string olderToken;

        private string newerToken;

        private string olderPath;

        private string newerPath;

        /// <summary>
        /// Tokens and Paths are expected as [older, newer]; their length is not checked here.
        /// </summary>
        private string[] tokens;

        private string[] paths;

        private string olderPassword;

        private string newerPassword;

        private SelectionMetadataDto olderSelection;

        private SelectionMetadataDto newerSelection;

        /// <summary>
        /// Nullable flags let a handler tell an omitted option from an explicit false.
        /// </summary>
        private bool? oneClick;

        private bool? compareOpenDocs;

        private CompareVersionsRequest compareVersions;

        private string profile;

        private string comparisonType;

        /// <summary>
        /// Object so the value may arrive as a boolean or a string such as "true"; the consumer
        /// must handle both and null.
        /// </summary>
        private object useOcr;

        /// <summary>
        /// Plain bool, not nullable: the constructor sets it to true, so an omitted Run means run,
        /// and only an explicit false skips it.
        /// </summary>
        private bool run;

        private bool? hideChanges;

        private bool? previewText;

        private string source;

        private bool? backgroundMode;

        /// <summary>
        /// Token or path for the older/base file
        /// </summary>
        public string OlderToken {
            get {
                return olderToken;
            }
            set {
                olderToken = value;
            }
        }

        /// <summary>
        /// Token or path for the newer/comparison file (optional if CompareVersions provided)
        /// </summary>
        public string NewerToken {
            get {
                return newerToken;
            }
            set {
                newerToken = value;
            }
        }

        /// <summary>
        /// Direct file path for older version (backward compatibility)
        /// </summary>
        public string OlderPath {
            get {
                return olderPath;
            }
            set {
                olderPath = value;
            }
        }

        /// <summary>
        /// Direct file path for newer version (backward compatibility)
        /// </summary>
        public string NewerPath {
            get {
                return newerPath;
            }
            set {
                newerPath = value;
            }
        }

        /// <summary>
        /// Token array of [older, newer] (backward compatibility)
        /// </summary>
        public string[] Tokens {
            get {
                return tokens;
            }
            set {
                tokens = value;
            }
        }

        /// <summary>
        /// Path array of [older, newer] (backward compatibility)
        /// </summary>
        public string[] Paths {
            get {
                return paths;
            }
            set {
                paths = value;
            }
        }

        /// <summary>
        /// Password for older file (optional, for encrypted files only)
        /// </summary>
        public string OlderPassword {
            get {
                return olderPassword;
            }
            set {
                olderPassword = value;
            }
        }

        /// <summary>
        /// Password for newer file (optional, for encrypted files only)
        /// </summary>
        public string NewerPassword {
            get {
                return newerPassword;
            }
            set {
                newerPassword = value;
            }
        }

        /// <summary>
        /// Selection metadata for older file (v2)
        /// </summary>
        public SelectionMetadataDto OlderSelection {
            get {
                return olderSelection;
            }
            set {
                olderSelection = value;
            }
        }

        /// <summary>
        /// Selection metadata for newer file (v2)
        /// </summary>
        public SelectionMetadataDto NewerSelection {
            get {
                return newerSelection;
            }
            set {
                newerSelection = value;
            }
        }

        /// <summary>
        /// Whether to use one-click comparison from DMS
        /// </summary>
        public bool? OneClick {
            get {
                return oneClick;
            }
            set {
                oneClick = value;
            }
        }

        /// <summary>
        /// Whether to compare currently open documents
        /// </summary>
        public bool? CompareOpenDocs {
            get {
                return compareOpenDocs;
            }
            set {
                compareOpenDocs = value;
            }
        }

        /// <summary>
        /// Version comparison request (alternative to NewerPath/NewerToken)
        /// </summary>
        public CompareVersionsRequest CompareVersions {
            get {
                return compareVersions;
            }
            set {
                compareVersions = value;
            }
        }

        /// <summary>
        /// Profile to use for this comparison (overrides default)
        /// </summary>
        public string Profile {
            get {
                return profile;
            }
            set {
                profile = value;
            }
        }

        /// <summary>
        /// Comparison type (e.g., "Word", "Excel", "PowerPoint")
        /// </summary>
        public string ComparisonType {
            get {
                return comparisonType;
            }
            set {
                comparisonType = value;
            }
        }

        /// <summary>
        /// Use OCR? (boolean, "true", "false", or null)
        /// </summary>
        public object UseOcr {
            get {
                return useOcr;
            }
            set {
                useOcr = value;
            }
        }

        /// <summary>
        /// Whether to run the comparison after building job (default: true)
        /// </summary>
        public bool Run {
            get {
                return run;
            }
            set {
                run = value;
            }
        }

        /// <summary>
        /// If true, markup will be hidden
        /// </summary>
        public bool? HideChanges {
            get {
                return hideChanges;
            }
            set {
                hideChanges = value;
            }
        }

        /// <summary>
        /// Requests a text preview
        /// </summary>
        public bool? PreviewText {
            get {
                return previewText;
            }
            set {
                previewText = value;
            }
        }

        /// <summary>
        /// Request source
        /// </summary>
        public string Source {
            get {
                return source;
            }
            set {
                source = value;
            }
        }

        /// <summary>
        /// If true, do not show the desktop window; produce result in background
        /// </summary>
        public bool? BackgroundMode {
            get {
                return backgroundMode;
            }
            set {
                backgroundMode = value;
            }
        }

        public CompareRequest() {
            // Without this default an omitted Run would deserialize as false and jobs would be
            // built but never run.
            run = true;
        }
    }
}
