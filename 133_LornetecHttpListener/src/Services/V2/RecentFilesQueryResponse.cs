using System;
using System.Collections.Generic;

namespace Lornetec.HttpListener.Services.V2
{
    /// <summary>
    /// Recent files query response compatible with Microsoft Office add-in
    /// </summary>
    public class RecentFilesQueryResponse
    {
        private RecentFileDto[] files;

        /// <summary>
        /// List of recent files
        /// </summary>
        public RecentFileDto[] Files {
            get {
                return files;
            }
            set {
                files = value;
            }
        }

        /// <summary>
        /// Files starts as the shared empty array, so an unfilled response yields an empty list
        /// instead of null.
        /// </summary>
        public RecentFilesQueryResponse() {
            files = Array.Empty<RecentFileDto>();
        }
    }
}
