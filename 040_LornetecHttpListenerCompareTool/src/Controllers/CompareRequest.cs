/*
 * Carries the body of a compare request, read by Json.NET with camel-case names such as
 * oldFileToken or documentUrls; the nullable flags stay null when absent, and UseOcr, typed
 * object, accepts any JSON value.
 */
using Newtonsoft.Json;

namespace Lornetec.HttpListener.CompareTool.Models
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public class CompareRequest
    {
        public string OldFileToken { get; set; }
        public string NewFileToken { get; set; }
        public string OldDocumentUrl { get; set; }
        public string NewDocumentUrl { get; set; }
        public string[] FileTokens { get; set; }
        public string[] DocumentUrls { get; set; }
        public string Profile { get; set; }
        public object UseOcr { get; set; }
        public bool? Run { get; set; }
        public bool? HideChanges { get; set; }
        public bool? PreviewText { get; set; }
        
        public string Source { get; set; }
        public SourceInfo SourceInfo { get; set; }
    }
}
