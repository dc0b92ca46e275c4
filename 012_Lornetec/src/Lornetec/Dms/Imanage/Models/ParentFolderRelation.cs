using Newtonsoft.Json;

namespace Lornetec.Dms.Imanage.Models
{
    /// <summary>
    /// Represents a relation between a document and its parent folder.
    /// </summary>
    internal sealed class ParentFolderRelation
    {
        /// <summary>
        /// Gets the document number.
        /// </summary>
        [JsonProperty("document")]
        public int DocumentNumber { get; init; }

        /// <summary>
        /// Gets the folder number.
        /// </summary>
        [JsonProperty("folder")]
        public int FolderId { get; init; }
    }
}
