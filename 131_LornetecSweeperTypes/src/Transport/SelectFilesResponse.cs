/*
 * Carries a list of staged files as camel-case JSON; when the list is omitted, Files stays an
 * empty list instead of null.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Sweeper.Types.Transport
{
    [Serializable]
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public record SelectFilesResponse
    {
        public List<StagedFileDto> Files { get; set; } = new();
    }
}
