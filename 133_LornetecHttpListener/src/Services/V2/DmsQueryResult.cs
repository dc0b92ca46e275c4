/*
 * A settable record for one DMS lookup: whether the item counts as DMS-held, the DMS type, a path,
 * and the document's id, version, comments and display name. Unlike DmsQueryResponse, it carries
 * Path rather than FileName.
 */
namespace Lornetec.HttpListener.Services.V2
{
    public class DmsQueryResult
    {
        private bool isDms;

        private string dmsType;

        private string path;

        private string documentId;

        private string version;

        private string comments;

        private string displayName;

        public bool IsDms {
            get {
                return isDms;
            }
            set {
                isDms = value;
            }
        }

        public string DmsType {
            get {
                return dmsType;
            }
            set {
                dmsType = value;
            }
        }

        public string Path {
            get {
                return path;
            }
            set {
                path = value;
            }
        }

        public string DocumentId {
            get {
                return documentId;
            }
            set {
                documentId = value;
            }
        }

        public string Version {
            get {
                return version;
            }
            set {
                version = value;
            }
        }

        public string Comments {
            get {
                return comments;
            }
            set {
                comments = value;
            }
        }

        public string DisplayName {
            get {
                return displayName;
            }
            set {
                displayName = value;
            }
        }

        /// <summary>
        /// Only DmsType and Path get empty-string defaults; DocumentId, Version, Comments and
        /// DisplayName start null and IsDms starts false. A reader must therefore null-check those
        /// four strings on a partly filled result.
        /// </summary>
        public DmsQueryResult() {
            dmsType = "";
            path = "";
        }
    }
}
