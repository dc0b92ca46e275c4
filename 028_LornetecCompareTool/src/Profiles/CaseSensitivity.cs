/*
 * Selects case-sensitive or case-insensitive comparison, with fixed values 0 and 1.
 */
using System;

namespace Lornetec.CompareTool.Profiles;

[Serializable]
public enum CaseSensitivity
{
	CaseSensitive = 0,
	IgnoreCase = 1
}
