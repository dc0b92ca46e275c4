/*
 * Version 2 revised-line mark, serialized by member name as None, Left or Right.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Lornetec.CompareTool.Profiles.Serialization.V2;

[Serializable]
[JsonConverter( typeof( StringEnumConverter ) )]
public enum WordMarkupRevisedLineMarkDtoV2
{
	None,
	Left,
	Right
}
