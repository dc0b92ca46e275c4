/*
 * Selects character-level or word-level granularity, with fixed values 0 and 1.
 */
using System;

namespace Lornetec.CompareTool.Profiles;

[Serializable]
public enum ComparisonResolution
{
	CharacterLevel = 0,
	WordLevel = 1
}
