/*
 * Version 2 comment modes, explicitly numbered 0 to 4 in version 1's order.
 */
using System;

namespace Lornetec.CompareTool.Profiles.Serialization.V2;

[Serializable]
public enum RedlineCommentOptionDtoV2
{
	CompareComments = 0,
	ShowOriginalAndModified = 1,
	ShowOriginal = 2,
	ShowModified = 3,
	HideAll = 4
}
