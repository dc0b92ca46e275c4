/*
 * Version 1 case sensitivity, with explicit values 0 and 1.
 */
using System;

namespace Lornetec.CompareTool.Profiles.Serialization.V1;

[Serializable]
public enum CaseSensitivityDtoV1
{
	CaseSensitive = 0,
	IgnoreCase = 1
}
