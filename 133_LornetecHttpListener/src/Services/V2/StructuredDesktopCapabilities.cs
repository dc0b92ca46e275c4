using System.Collections.Generic;

namespace Lornetec.HttpListener.Services.V2
{
    /// <summary>
    /// Structured capabilities response.
    /// </summary>
    public class StructuredDesktopCapabilities {
        private List<string> comparisonTypes;

        private List<string> features;

        private List<string> dmsIntegrations;

        private Dictionary<string, string[]> formatComparisonMatrix;

        private ValidationLimits validationLimits;

        /// <summary>
        /// List of supported comparison output types (e.g., ["ppt", "pdf", "html"])
        /// </summary>
        public List<string> ComparisonTypes {
            get {
                return comparisonTypes;
            }
            set {
                comparisonTypes = value;
            }
        }

        /// <summary>
        /// List of supported desktop features (e.g., ["inPlaceTrackChanges", "profileSelection"])
        /// </summary>
        public List<string> Features {
            get {
                return features;
            }
            set {
                features = value;
            }
        }

        /// <summary>
        /// List of supported DMS integrations (e.g., ["iManage", "NetDocuments"])
        /// </summary>
        public List<string> DmsIntegrations {
            get {
                return dmsIntegrations;
            }
            set {
                dmsIntegrations = value;
            }
        }

        /// <summary>
        /// Dictionary mapping source format to valid target formats
        /// Example: { "docx": ["pdf", "docx", "html"], "pptx": ["pdf", "pptx"] }
        /// </summary>
        public Dictionary<string, string[]> FormatComparisonMatrix {
            get {
                return formatComparisonMatrix;
            }
            set {
                formatComparisonMatrix = value;
            }
        }

        /// <summary>
        /// Validation limits for file operations
        /// </summary>
        public ValidationLimits ValidationLimits {
            get {
                return validationLimits;
            }
            set {
                validationLimits = value;
            }
        }

        /// <summary>
        /// Every collection and the limits object are created here, so readers can add to or
        /// enumerate them without null checks unless a setter later assigns null.
        /// </summary>
        public StructuredDesktopCapabilities() {
            comparisonTypes = new List<string>();
            features = new List<string>();
            dmsIntegrations = new List<string>();
            // Keys are compared with the default ordinal, case-sensitive comparer, so "docx" and
            // "DOCX" would be separate entries.
            formatComparisonMatrix = new Dictionary<string, string[]>();
            validationLimits = new ValidationLimits();
        }
    }
}
