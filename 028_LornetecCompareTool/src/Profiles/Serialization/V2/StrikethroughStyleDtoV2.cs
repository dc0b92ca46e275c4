/*
 * Version 2 strikethrough style, written to JSON by member name through Newtonsoft's
 * StringEnumConverter.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Lornetec.CompareTool.Profiles.Serialization.V2;

[Serializable]
[JsonConverter( typeof( StringEnumConverter ) )]
public enum StrikethroughStyleDtoV2
{
	None,
	SingleLine,
	DoubleLine
}
