/*
 * Bold and italic flags. Newtonsoft writes the combination Bold plus Italic, value 3, as the text
 * "Bold, Italic".
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Lornetec.CompareTool.Profiles.Serialization.V2;

[Serializable]
[JsonConverter( typeof( StringEnumConverter ) )]
[Flags]
public enum TextEmphasisDtoV2
{
	None = 0,
	Bold = 1 << 0,
	Italic = 1 << 1
}
