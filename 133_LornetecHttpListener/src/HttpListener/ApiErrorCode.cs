using Lornetec.HttpListener.HttpListener;
using Lornetec.HttpListener.Models;
using Lornetec.HttpListener.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Lornetec.HttpListener.HttpListener
{
    [JsonConverter(typeof(Lornetec.Utilities.NetStandard.Json.CamelCaseStringEnumConverter))]
    public enum ApiErrorCode
    {
        Unknown = 0,
        NoResponse = 1,
    }
}
