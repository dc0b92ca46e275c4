/*
 * Version 2 underline styles, serialized by name, so the JSON holds text such as Thick rather than
 * 3.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Lornetec.CompareTool.Profiles.Serialization.V2;

[Serializable]
[JsonConverter( typeof( StringEnumConverter ) )]	
public enum UnderlineStyleDtoV2
{
	None,
	SingleLine,
	DoubleLine,
	Thick
}
