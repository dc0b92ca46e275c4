/*
 * Version 1 strikethrough style with implicit values from None at 0 to DoubleLine at 2.
 */
using System;

namespace Lornetec.CompareTool.Profiles.Serialization.V1;

[Serializable]
public enum StrikethroughStyleDtoV1
{
	None,
	SingleLine,
	DoubleLine
}
