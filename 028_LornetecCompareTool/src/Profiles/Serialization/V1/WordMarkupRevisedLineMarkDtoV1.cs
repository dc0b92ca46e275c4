/*
 * Version 1 revised-line mark position with implicit values None 0, Left 1 and Right 2.
 */
using System;

namespace Lornetec.CompareTool.Profiles.Serialization.V1;

[Serializable]
public enum WordMarkupRevisedLineMarkDtoV1
{
	None,
	Left,
	Right
}
