using System;

namespace Lornetec.HttpListener.Services.V2
{
    /// <summary>
    /// Single recent file entry
    /// </summary>
    public class RecentFileDto
    {
        private string name;

        private string path;

        private DateTime lastAccessed;

        private string source;

        /// <summary>
        /// File name (without path)
        /// </summary>
        public string Name {
            get {
                return name;
            }
            set {
                name = value;
            }
        }

        /// <summary>
        /// Full path to the file (may be UNC, file://, or standard path)
        /// </summary>
        public string Path {
            get {
                return path;
            }
            set {
                path = value;
            }
        }

        /// <summary>
        /// Timestamp of last access
        /// </summary>
        public DateTime LastAccessed {
            get {
                return lastAccessed;
            }
            set {
                lastAccessed = value;
            }
        }

        /// <summary>
        /// Optional: source application or location (e.g., "Word", "CompareTool")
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
        /// Name, Path and Source start empty; LastAccessed stays DateTime.MinValue unless set,
        /// which clients should not read as a real access time.
        /// </summary>
        public RecentFileDto() {
            name = "";
            path = "";
            source = "";
        }
    }
}
