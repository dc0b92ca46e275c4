using System.Collections.Generic;


namespace Lornetec.FileManager {
    /// <summary>
    /// A provider config bundles the provider name with its advertised capabilities.
    /// </summary>
    public class FileProviderConfig : IFileProviderConfig {
        /// <summary>
        /// Supported operations for this provider.
        /// </summary>
        public IFileProviderCapabilities Capabilities {
            get => capabilities_;
            set => capabilities_ = value;
        }
        private IFileProviderCapabilities capabilities_;
        public string ProviderName {
            get => providerName_;
            set => providerName_ = value;
        }
        private string providerName_;
        /// <summary>
        /// A path of strings, in the same form as ItemLocator.Path.
        /// </summary>
        public List<string> RootLocator {
            get => rootLocator_;
            set => rootLocator_ = value;
        }
        private List<string> rootLocator_;
        /// <summary>
        /// Initializes a new instance from explicit values.
        /// </summary>
        public FileProviderConfig(string providerName, IFileProviderCapabilities capabilities, List<string> rootLocator){
            // Stored as given with no null checks or copies, so the caller's root locator list is
            // shared with this config.
            Capabilities = capabilities;
            ProviderName = providerName;
            RootLocator = rootLocator;
        }
    }
}
