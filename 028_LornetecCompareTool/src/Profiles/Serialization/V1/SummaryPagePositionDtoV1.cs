/*
 * Version 1 summary page flags; Both combines Start and End into value 3.
 */
using System;

namespace Lornetec.CompareTool.Profiles.Serialization.V1;

[Serializable]
[Flags]
public enum SummaryPagePositionDtoV1
{
	Skipped = 0,
	Start = 1 << 0,
	End = 1 << 1,
	Both = Start | End
}
