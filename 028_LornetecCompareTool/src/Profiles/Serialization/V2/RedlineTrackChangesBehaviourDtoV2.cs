/*
 * Version 2 track-changes behaviour with implicit values Unknown 0, Open 1 and Save 2.
 */
using System;

namespace Lornetec.CompareTool.Profiles.Serialization.V2;

[Serializable]
public enum RedlineTrackChangesBehaviourDtoV2
{
	Unknown,
	Open,
	Save
}
