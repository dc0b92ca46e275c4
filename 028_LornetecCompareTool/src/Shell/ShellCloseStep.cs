namespace Lornetec.CompareTool.Shell;

/// <summary> One-way phases of shell close, in order. </summary>
internal enum ShellCloseStep
{
	/// <summary>
	/// Steps only move forward; ReportVetoed is the first phase.
	/// </summary>
	ReportVetoed = 0,
	ParkAndClose = 1,
	AwaitDisposal = 2,
	DisposeTabs = 3
}
