/*
 * Lists scan result states, marked serializable, which Json.NET writes through the
 * CamelCaseStringEnumConverter named on the type.
 */
using System;
using Lornetec.Json;
using Newtonsoft.Json;

namespace Lornetec.HttpListener.Sweeper
{
    [JsonConverter(typeof(CamelCaseStringEnumConverter))]
    [Serializable]
    public enum SimpleScanStatus
    {
        Clean,
        ContainsMetadata,
        PasswordRequired,
        PasswordInvalid,
        UnsupportedFile,
        Error,
        MipProtected
    }
}
