/*
 * Three action kinds, serialized to JSON through LispCaseStringEnumConverter; the zero default is
 * Preserve.
 */
using System;
using Lornetec.Json;
using Newtonsoft.Json;

namespace Lornetec.Sweeper.Types.Transport;

[Serializable]
[JsonConverter(typeof(LispCaseStringEnumConverter))]
public enum ActionKind
{
    Preserve,
    Remove,
    Replace
}
