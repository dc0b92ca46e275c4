/*
 * Five comment-handling modes, explicitly numbered 0 to 4.
 */
using System;

namespace Lornetec.CompareTool.Profiles;

[Serializable]
public enum RedlineCommentOption
{
	CompareComments = 0,
	ShowOriginalAndModified = 1,
	ShowOriginal = 2,
	ShowModified = 3,
	HideAll = 4
}
