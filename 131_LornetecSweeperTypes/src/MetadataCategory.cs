/*
 * Metadata categories, marked serializable and written to JSON through the attached
 * LispCaseStringEnumConverter.
 */
using System;
using Lornetec.Json;
using Newtonsoft.Json;

namespace Lornetec.Sweeper.Types;

[Serializable]
[JsonConverter(typeof(LispCaseStringEnumConverter))]
public enum MetadataCategory
{
    Personal,
    Content,
    ChangesComments,
    DocumentProps,
    Other
}
