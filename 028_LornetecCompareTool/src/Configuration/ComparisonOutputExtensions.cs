/*
 * Converts the configuration enum ComparisonOutputDto to the runner's ComparisonOutput enum and
 * back, one member at a time. Both switches list the same ten members. Any other value, such as an
 * integer cast to the enum, throws ArgumentOutOfRangeException.
 */
using System;
using Lornetec.CompareRunner;

namespace Lornetec.CompareTool.Configuration
{
	public static class ComparisonOutputExtensions
	{
		/// <summary>
		/// A new ComparisonOutputDto member with no arm here compiles but throws at run time, so
		/// both switches must be changed together.
		/// </summary>
		public static ComparisonOutput ToComparisonOutput (this ComparisonOutputDto dto) =>
			dto switch
			{
				ComparisonOutputDto.Lornetec => ComparisonOutput.Lornetec,
				ComparisonOutputDto.Redline => ComparisonOutput.Redline,
				ComparisonOutputDto.RedlineDocx => ComparisonOutput.RedlineDocx,
				ComparisonOutputDto.TrackChangesWord => ComparisonOutput.TrackChangesWord,
				ComparisonOutputDto.ChangedPages => ComparisonOutput.ChangedPages,
				ComparisonOutputDto.RedlineExcel => ComparisonOutput.RedlineExcel,
				ComparisonOutputDto.RedlinePowerpoint => ComparisonOutput.RedlinePowerpoint,
				ComparisonOutputDto.NativeOffice => ComparisonOutput.NativeOffice,
				ComparisonOutputDto.DeparturesTable => ComparisonOutput.DeparturesTable,
				ComparisonOutputDto.TextOnly => ComparisonOutput.TextOnly,
				_ => throw new ArgumentOutOfRangeException(nameof(dto), dto, null)
			};

		/// <summary>
		/// This is the inverse of ToComparisonOutput, so a round trip returns the starting value
		/// for each of the ten mapped members.
		/// </summary>
		public static ComparisonOutputDto ToDto(this ComparisonOutput outputType) =>
			outputType switch
			{
				ComparisonOutput.Lornetec => ComparisonOutputDto.Lornetec,
				ComparisonOutput.Redline => ComparisonOutputDto.Redline,
				ComparisonOutput.RedlineDocx => ComparisonOutputDto.RedlineDocx,
				ComparisonOutput.TrackChangesWord => ComparisonOutputDto.TrackChangesWord,
				ComparisonOutput.ChangedPages => ComparisonOutputDto.ChangedPages,
				ComparisonOutput.RedlineExcel => ComparisonOutputDto.RedlineExcel,
				ComparisonOutput.RedlinePowerpoint => ComparisonOutputDto.RedlinePowerpoint,
				ComparisonOutput.NativeOffice => ComparisonOutputDto.NativeOffice,
				ComparisonOutput.DeparturesTable => ComparisonOutputDto.DeparturesTable,
				ComparisonOutput.TextOnly => ComparisonOutputDto.TextOnly,
				_ => throw new ArgumentOutOfRangeException(nameof(outputType), outputType, null)
			};
	}
}
