/*
 * Version 1 underline styles with implicit values from None at 0 to Thick at 3.
 */
using System;

namespace Lornetec.CompareTool.Profiles.Serialization.V1;

[Serializable]
public enum UnderlineStyleDtoV1
{
	None,
	SingleLine,
	DoubleLine,
	Thick
}
