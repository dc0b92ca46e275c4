/*
 * Describes one monitored open file, serialized by Newtonsoft.Json with camelCase names. Defaults
 * differ by field: path, name, source and instance id start empty, LastSeen starts at construction
 * time in UTC, Username and DisplayName start null, and Active starts false.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Lornetec.HttpListener.CompareTool.Models
{
    /// <summary>
    /// Represents information about an open file being monitored
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public class OpenFileInfo
    {
        private string filePath = "";
        private string fileName = "";
        private string source = "";
        private string instanceId = "";
        /// <summary>
        /// Set when the object is created, which includes deserialization, and replaced only if the
        /// JSON supplies lastSeen.
        /// </summary>
        private DateTime lastSeen = DateTime.UtcNow;
        private string username;
        /// <summary>
        /// These three are marked nullable and start null, so readers must handle their absence.
        /// </summary>
        private string? documentId = null;
        private string? version = null;
        private string? comments = null;
        private string displayName;
        /// <summary>
        /// Read-only and never null: callers add to this list in place, and on deserialization
        /// Newtonsoft fills this existing instance because the property has no setter.
        /// </summary>
        private readonly List<string> sources = new List<string>();
        /// <summary>
        /// Starts false, so a newly created or deserialized entry without an active value counts as
        /// inactive.
        /// </summary>
        private bool active = false;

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

        public string InstanceId
        {
            get => instanceId;
            set => instanceId = value;
        }

        public DateTime LastSeen
        {
            get => lastSeen;
            set => lastSeen = value;
        }

        public string Username
        {
            get => username;
            set => username = value;
        }

        public string? DocumentId
        {
            get => documentId;
            set => documentId = value;
        }

        public string? Version
        {
            get => version;
            set => version = value;
        }

        public string? Comments
        {
            get => comments;
            set => comments = value;
        }

        public string DisplayName
        {
            get => displayName;
            set => displayName = value;
        }

        public List<string> Sources => sources;

        public bool Active
        {
            get => active;
            set => active = value;
        }
    }
}
