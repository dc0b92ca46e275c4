/*
 * Three subfield kinds, serialized to JSON through LispCaseStringEnumConverter; the zero default
 * is Author.
 */
using System;
using Lornetec.Json;
using Newtonsoft.Json;

namespace Lornetec.Sweeper.Types.Transport;

[Serializable]
[JsonConverter(typeof(LispCaseStringEnumConverter))]
public enum SubfieldKind
{
    Author,
    Initial,
    Date
}
