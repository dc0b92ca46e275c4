/*
 * Spreadsheet compare scope. Newtonsoft's StringEnumConverter writes members by name, so renaming
 * one changes the stored JSON text.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Lornetec.CompareTool.Profiles.Serialization.V2;

[Serializable]
[JsonConverter( typeof( StringEnumConverter ) )]
public enum ExcelRedlineCompareTypeDtoV2
{
	ValuesAndFormulas = 0,
	ValuesOnly = 1,
	FormulasOnly = 2
}
