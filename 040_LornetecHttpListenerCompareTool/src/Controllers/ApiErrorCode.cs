/*
 * Error codes for API replies, serialized through the attached JSON converter.
 */
using Newtonsoft.Json;

namespace Lornetec.HttpListener.CompareTool.Controllers
{
    [JsonConverter(typeof(Lornetec.Json.CamelCaseStringEnumConverter))]
    public enum ApiErrorCode
    {
        Unknown = 0,
        NoResponse = 1,
    }
}
