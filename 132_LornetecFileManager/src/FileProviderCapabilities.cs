/*
 * Holds one on/off switch per provider operation, and a provider config exposes the set as its
 * capabilities. Each property is a plain get/set over its own backing field. No flag is validated
 * or checked against another, so any combination can be set. The constructor assigns nothing, so
 * every flag starts false until a caller sets it.
 */
namespace Lornetec.FileManager {
    /// <summary>
    /// Declares what operations a file provider supports.
    /// </summary>
    public class FileProviderCapabilities : IFileProviderCapabilities {
        /// <summary>
        /// Like every flag here this defaults to false, so a freshly constructed instance
        /// advertises no operations at all.
        /// </summary>
        public bool EnableBookmarkedItems {
            get => enableBookmarkedItems_;
            set => enableBookmarkedItems_ = value;
        }
        private bool enableBookmarkedItems_;
        public bool EnableCheckLocking {
            get => enableCheckLocking_;
            set => enableCheckLocking_ = value;
        }
        private bool enableCheckLocking_;
        public bool EnableCopy {
            get => enableCopy_;
            set => enableCopy_ = value;
        }
        private bool enableCopy_;
        public bool EnableCreateFolder {
            get => enableCreateFolder_;
            set => enableCreateFolder_ = value;
        }
        private bool enableCreateFolder_;
        public bool EnableDelete {
            get => enableDelete_;
            set => enableDelete_ = value;
        }
        private bool enableDelete_;
        public bool EnableSelect {
            get => enableSelect_;
            set => enableSelect_ = value;
        }
        private bool enableSelect_;
        public bool EnableLinkedItems {
            get => enableLinkedItems_;
            set => enableLinkedItems_ = value;
        }
        private bool enableLinkedItems_;
        public bool EnableMove {
            get => enableMove_;
            set => enableMove_ = value;
        }
        private bool enableMove_;
        public bool EnableRecentItems {
            get => enableRecentItems_;
            set => enableRecentItems_ = value;
        }
        private bool enableRecentItems_;
        public bool EnableRename {
            get => enableRename_;
            set => enableRename_ = value;
        }
        private bool enableRename_;
        public bool EnableSearch {
            get => enableSearch_;
            set => enableSearch_ = value;
        }
        private bool enableSearch_;
        public bool EnableSave {
            get => enableSave_;
            set => enableSave_ = value;
        }
        private bool enableSave_;
        /// <summary>
        /// Versioning is an independent switch; nothing in this class ties it to EnableSave or any
        /// other flag.
        /// </summary>
        public bool EnableVersioning {
            get => enableVersioning_;
            set => enableVersioning_ = value;
        }
        private bool enableVersioning_;
        /// <summary>
        /// Leaves all thirteen flags at false; callers must switch on each operation the provider
        /// supports.
        /// </summary>
        public FileProviderCapabilities(){}
    }
}
