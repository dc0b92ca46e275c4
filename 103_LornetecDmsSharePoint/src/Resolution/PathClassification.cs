/*
 * Categories an input path or link can fall into, numbered from zero in order: LocalWorkOneDrive
 * is 0, also the default, and Unknown is 18.
 */
using System.Diagnostics.CodeAnalysis;

namespace Lornetec.Dms.SharePoint.Resolution;

public enum PathClassification
{
	LocalWorkOneDrive,
	LocalPersonalOneDrive,
	LocalKfmRedirected,
	LocalPlain,
	SharePointUrl,
	SharePointSharingLink,
	PersonalOneDriveLink,
	WebDavUnc,
	SharePointVersionUrl,
	OutlookSafeLink,
	FileUri,
	Untitled,
	ProtectedViewTemp,
	OfficeUriScheme,
	RejectLoop,
	RejectStream,
	RejectWhiteboard,
	RejectListsItem,
	Unknown,
}
