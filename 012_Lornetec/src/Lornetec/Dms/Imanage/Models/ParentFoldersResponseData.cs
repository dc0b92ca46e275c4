using Newtonsoft.Json;

namespace Lornetec.Dms.Imanage.Models
{
    /// <summary>
    /// Represents the data of a response from iManage REST API to get all parent folders of a subfolder.
    /// </summary>
    internal sealed class ParentFoldersResponseData
    {
        /// <summary>
        /// Gets all parent folders of a subfolder.
        /// </summary>
        [JsonProperty("data")]
        public ParentFolderRelation[] Data { get; set; } = [];
    }
}
