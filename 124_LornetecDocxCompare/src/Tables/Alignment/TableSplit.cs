/*
 * Pairs an original row number with a new id; SplitPlan keeps lists of these per string key.
 */
namespace Lornetec.Docx.Compare.Tables.Alignment;

/// <summary>
/// Being a record, two instances are equal when both fields match.
/// </summary>
internal record TableSplit(int OriginalRow, string NewId);
