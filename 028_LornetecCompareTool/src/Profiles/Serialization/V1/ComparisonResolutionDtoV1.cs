/*
 * Version 1 resolution with implicit values: CharacterLevel is 0 and WordLevel is 1.
 */
using System;

namespace Lornetec.CompareTool.Profiles.Serialization.V1;

[Serializable]
public enum ComparisonResolutionDtoV1
{
	CharacterLevel,
	WordLevel
}
