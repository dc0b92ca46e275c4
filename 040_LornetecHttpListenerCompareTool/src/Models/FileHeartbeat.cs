/*
 * Heartbeat payload serialized by Newtonsoft.Json with camelCase names, so InstanceId becomes
 * instanceId. Every field starts as an empty string, so a property missing from incoming JSON
 * reads as "" rather than null.
 */
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace Lornetec.HttpListener.CompareTool.Models
{
    /// <summary>
    /// Represents the heartbeat payload for file monitoring
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public class FileHeartbeat
    {
        /// <summary>
        /// An explicit JSON null still replaces these defaults, because the setters store whatever
        /// they are given.
        /// </summary>
        private string instanceId = "";
        private string filePath = "";
        private string fileName = "";
        private string source = "";

        public string InstanceId
        {
            get => instanceId;
            set => instanceId = value;
        }

        public string FilePath
        {
            get => filePath;
            set => filePath = value;
        }

        public string FileName
        {
            get => fileName;
            set => fileName = value;
        }

        public string Source
        {
            get => source;
            set => source = value;
        }
    }
}
