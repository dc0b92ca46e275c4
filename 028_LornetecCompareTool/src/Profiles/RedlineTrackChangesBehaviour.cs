/*
 * Track-changes behaviour with Unknown as zero, so unset values read as Unknown.
 */
using System;

namespace Lornetec.CompareTool.Profiles;

[Serializable]
public enum RedlineTrackChangesBehaviour
{
	Unknown = 0,
	Open = 1,
	Save = 2
}
