/*
 * Reply for a text upload, giving its token, character count and expiry time as camelCase JSON
 * keys.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.HttpListener.Models
{
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public record TextUploadResult(
        string Token,
        int CharacterCount,
        DateTime ExpiresAt);
}
