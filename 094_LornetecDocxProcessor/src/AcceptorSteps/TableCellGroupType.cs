namespace Lornetec.Docx.Processor.AcceptorSteps
{
	/// <summary>
	/// How CleanupSweep groups the cells of a row: a kept cell stands alone, while a deleted cell
	/// (or the kept cell just before one) joins the group that is merged into one spanning cell.
	/// </summary>
	internal enum TableCellGroupType
	{
		KeepContent,
		DeletedContent,
	}
}
