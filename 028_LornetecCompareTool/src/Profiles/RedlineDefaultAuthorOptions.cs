/*
 * Sources for the default author name, explicitly numbered 0 to 5.
 */
using System;

namespace Lornetec.CompareTool.Profiles;

[Serializable]
public enum RedlineDefaultAuthorOptions
{
	Default = 0,
	LastModified = 1,
	DocumentAuthor = 2,
	Custom = 3,
	OfficeUserName = 4,
	OfficeUserInitials = 5
}
