/*
 * Summary page placement flags; Both combines Start (1) and End (2) into 3.
 */
using System;

namespace Lornetec.CompareTool.Profiles;

[Serializable]
[Flags]
public enum SummaryPagePosition
{
	Skipped = 0,
	Start = 1 << 0,
	End = 1 << 1,
	Both = Start | End
}
