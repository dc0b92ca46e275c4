/*
 * Reply record for an uploaded file. Newtonsoft writes its members as camelCase keys such as
 * token, fileSizeBytes and expiresAt.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.HttpListener.Models
{
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public record FileUploadResult(
        string Token,
        string OriginalFileName,
        long FileSizeBytes,
        DateTime ExpiresAt);
}
