/*
 * Version 2 resolution, explicitly numbered to match version 1's implicit 0 and 1.
 */
using System;

namespace Lornetec.CompareTool.Profiles.Serialization.V2;

[Serializable]
public enum ComparisonResolutionDtoV2
{
	CharacterLevel = 0,
	WordLevel = 1
}
