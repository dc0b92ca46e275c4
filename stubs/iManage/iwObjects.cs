// Stand-in for iManage.iwObjects (iManage Work COM client, not served): only the members the parts call.
using Newtonsoft.Json;

namespace iManage.iwObjects
{
    /// <summary>A document as the REST server returns it.</summary>
    public class WDocument
    {
        [JsonProperty("id")]
        public string ID { get; set; }

        [JsonProperty("version")]
        public int ComputedVersionNumber { get; set; }
    }
}
