/*
 * Names the action taken on a matched item, serialized as strings through
 * LispCaseStringEnumConverter.
 */
using Lornetec.Utilities.NetStandard.Json;
using Newtonsoft.Json;

namespace Lornetec.Sweeper.Engine.Policies;

[System.SerializableAttribute]
[JsonConverterAttribute(typeof(LispCaseStringEnumConverter))]
public enum CleaningActionKind
{
    Preserve,
    Remove,
    StringReplace,
    ImageReplace,
    Flatten,
}
