/*
 * Describes where a file came from in a document management system and is serialized by
 * Newtonsoft.Json with camel-case property names. Every optional member starts null. The static
 * factory builds the NetDocuments case from a document id and a display version.
 */
using System;
using Lornetec.Metadata.WebHost;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Sweeper.Types.Transport
{
    [Serializable]
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public record DmsFileOriginDto : IDmsFileOrigin
    {
        /// <summary>
        /// <c>default(EFilesSource)</c> corresponds to being local, and therefore all other members are ignored.
        /// </summary>
        public EFilesSource Dms { get; set; } = default;

        public string? Library { get; set; } = null;

        public string? DocumentNumber { get; set; } = null;

        public string? VersionNumber { get; set; } = null;

        public string? DocumentId { get; set; } = null;

        /// <summary>
        /// Library and DocumentNumber stay null here, so only DocumentId and VersionNumber are set.
        /// </summary>
        public static DmsFileOriginDto ForNetDocuments(
            string documentId,
            string displayVersion)
        {
            return new DmsFileOriginDto
            {
                Dms = EFilesSource.NetDocuments,
                DocumentId = documentId,
                VersionNumber = displayVersion
            };
        }
    }
}
