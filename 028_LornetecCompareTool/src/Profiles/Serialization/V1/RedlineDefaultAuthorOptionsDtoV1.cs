/*
 * Version 1 author sources; their implicit numbers 0 to 5 match the explicit main enum.
 */
using System;

namespace Lornetec.CompareTool.Profiles.Serialization.V1;

[Serializable]
public enum RedlineDefaultAuthorOptionsDtoV1
{
	Default,
	LastModified,
	DocumentAuthor,
	Custom,
	OfficeUserName,
	OfficeUserInitials,
}
