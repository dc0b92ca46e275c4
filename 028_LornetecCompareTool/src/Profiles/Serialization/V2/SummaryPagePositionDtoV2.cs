/*
 * Version 2 summary page flags; Skipped is zero and Both is 3.
 */
using System;

namespace Lornetec.CompareTool.Profiles.Serialization.V2;

[Serializable]
[Flags]
public enum SummaryPagePositionDtoV2
{
	Skipped = 0,
	Start = 1 << 0,
	End = 1 << 1,
	Both = Start | End
}
