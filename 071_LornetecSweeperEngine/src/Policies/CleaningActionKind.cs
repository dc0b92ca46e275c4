/*
 * Lists what a policy may do with a piece of metadata; JSON reads and writes the names through
 * LispCaseStringEnumConverter.
 */
using System;
using Newtonsoft.Json;
using Lornetec.Json;
using JsonSerializer = Newtonsoft.Json.JsonSerializer;

namespace Lornetec.Sweeper.Engine.Policies
{
    [JsonConverter(typeof(LispCaseStringEnumConverter))]
    [Serializable]
    public enum CleaningActionKind
    {
        Preserve,
        Remove,
        StringReplace,
        ImageReplace,
        Flatten,
    }
}
