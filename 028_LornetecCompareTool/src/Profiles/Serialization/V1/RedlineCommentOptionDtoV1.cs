/*
 * Version 1 comment modes with implicit numbering from CompareComments at 0 to HideAll at 4.
 */
using System;

namespace Lornetec.CompareTool.Profiles.Serialization.V1;

[Serializable]
public enum RedlineCommentOptionDtoV1
{
	CompareComments,
	ShowOriginalAndModified,
	ShowOriginal,
	ShowModified,
	HideAll,
}
