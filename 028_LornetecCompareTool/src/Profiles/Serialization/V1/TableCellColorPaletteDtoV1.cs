/*
 * Version 1 cell highlight colours, numbered 0 to 7. NoHighlight is zero, so a default or unset
 * value means no highlight.
 */
using System;
using System.Text.Json.Serialization;
using Newtonsoft.Json.Converters;

namespace Lornetec.CompareTool.Profiles.Serialization.V1;

[Serializable]
[JsonConverter( typeof( StringEnumConverter ) )]
public enum TableCellColorPaletteDtoV1
{
	NoHighlight = 0,
	Pink = 1,
	LightYellow = 2,
	LightBlue = 3,
	LightPurple = 4,
	LightOrange = 5,
	LightGreen = 6,
	Grey = 7
}
