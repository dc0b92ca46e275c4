/*
 * The project manifest, stored as index.json at the root of a .lornetec zip: the serializer fills
 * it and the launcher reads it to find the extracted files. Paths are relative to the archive
 * root, and OutputType selects between side-by-side and redline handling.
 */
using Lornetec.CompareTool.Configuration;

namespace Lornetec.CompareTool.DotLornetec
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Serialized through data-contract members; every property is optional except the output type.
    /// </summary>
    [System.Serializable]
    [DataContract]
    public class ProjectIndex
    {
        [DataMember]
        public string? Version { get; set; }

        [DataMember]
        public ComparisonOutputDto OutputType { get; set; }

        [DataMember]
        public string? OldFile { get; set; }
        
        [DataMember]
        public string? NewFile { get; set; }
        
        /// <summary>
        /// The original-file paths are filled only by the redline saver, under original/left and
        /// original/right.
        /// </summary>
        [DataMember]
        public string? OldOriginalFile { get; set; }
        
        [DataMember]
        public string? NewOriginalFile { get; set; }

        /// <summary>
        /// Scrollmap and Changes are filled only for side-by-side projects.
        /// </summary>
        [DataMember]
        public string? Scrollmap { get; set; }

        [DataMember]
        public string? Changes { get; set; }

        // Redline specific

        [DataMember]
        public string? RevisionDocxFilePath { get; set; }

        [DataMember]
        public string? ViewerPdfFilePath { get; set; }

        /// <summary>
        /// The launcher requires this one for redline projects and fails if it is null.
        /// </summary>
        [DataMember]
        public string? RedlinePdfFilePath { get; set; }

        [DataMember]
        public string? RedlineChangedPagesPdfFilePath { get; set; }

        [DataMember]
        public string? ComparisonJson { get; set; }
    }
}
