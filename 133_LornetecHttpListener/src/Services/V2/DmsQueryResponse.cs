using System;

namespace Lornetec.HttpListener.Services.V2
{
    /// <summary>
    /// DMS query response compatible with Microsoft Office add-in
    /// </summary>
    public class DmsQueryResponse
    {
        private bool isDms;

        private string dmsType;

        private string documentId;

        private string version;

        private string comments;

        private string displayName;

        private string fileName;

        /// <summary>
        /// Whether the file was identified as coming from a DMS
        /// </summary>
        public bool IsDms {
            get {
                return isDms;
            }
            set {
                isDms = value;
            }
        }

        /// <summary>
        /// Type of DMS (iManage, NetDocuments, SharePoint, etc.)
        /// </summary>
        public string DmsType {
            get {
                return dmsType;
            }
            set {
                dmsType = value;
            }
        }

        /// <summary>
        /// Unique document identifier within the DMS
        /// </summary>
        public string DocumentId {
            get {
                return documentId;
            }
            set {
                documentId = value;
            }
        }

        /// <summary>
        /// Version number (e.g., "2.1" for iManage)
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
        /// Version comment or change description
        /// </summary>
        public string Comments {
            get {
                return comments;
            }
            set {
                comments = value;
            }
        }

        /// <summary>
        /// Human-readable document name (may differ from filename)
        /// </summary>
        public string DisplayName {
            get {
                return displayName;
            }
            set {
                displayName = value;
            }
        }

        /// <summary>
        /// Original filename for reference
        /// </summary>
        public string FileName {
            get {
                return fileName;
            }
            set {
                fileName = value;
            }
        }

        /// <summary>
        /// Only DmsType is defaulted; the other strings stay null, so serialized output may hold
        /// nulls for a non-DMS file.
        /// </summary>
        public DmsQueryResponse() {
            dmsType = "";
        }
    }
}
