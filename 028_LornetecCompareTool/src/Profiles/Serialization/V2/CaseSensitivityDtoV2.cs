/*
 * Version 2 case sensitivity, explicitly 0 and 1 as in version 1.
 */
using System;

namespace Lornetec.CompareTool.Profiles.Serialization.V2;

[Serializable]
public enum CaseSensitivityDtoV2
{
	CaseSensitive = 0,
	IgnoreCase = 1
}
