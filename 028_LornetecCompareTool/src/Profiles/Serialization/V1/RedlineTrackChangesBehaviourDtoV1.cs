/*
 * Version 1 track-changes behaviour with implicit values Unknown 0, Open 1 and Save 2.
 */
using System;

namespace Lornetec.CompareTool.Profiles.Serialization.V1;

[Serializable]
public enum RedlineTrackChangesBehaviourDtoV1
{
	Unknown,
	Open,
	Save,
}
