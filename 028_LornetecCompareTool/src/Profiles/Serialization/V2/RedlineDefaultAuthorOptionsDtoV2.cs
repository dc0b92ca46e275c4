/*
 * Version 2 author sources, explicitly numbered 0 to 5 in version 1's order.
 */
using System;

namespace Lornetec.CompareTool.Profiles.Serialization.V2;

[Serializable]
public enum RedlineDefaultAuthorOptionsDtoV2
{
	Default = 0,
	LastModified = 1,
	DocumentAuthor = 2,
	Custom = 3,
	OfficeUserName = 4,
	OfficeUserInitials = 5
}
