/*
 * Describes one staged file for camel-case JSON by its path and artefact handle; Origin stays null
 * unless a DMS origin is supplied.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Sweeper.Types.Transport
{
    [Serializable]
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public record StagedFileDto
    {
        public string Path { get; set; } = "";

        public ArtefactHandle Handle { get; set; }

        public DmsFileOriginDto? Origin { get; set; } = null;
    }
}
