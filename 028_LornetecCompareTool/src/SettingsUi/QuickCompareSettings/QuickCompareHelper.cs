/*
 * Builds the lists of output-file entries offered in the quick-compare settings for each
 * comparison type. Every list starts with fresh Original and Modified entries and then adds the
 * outputs for that type, with one entry checked by default. For redline comparisons, the requested
 * redline formats decide the redline entry's label and whether a changed-pages entry is added.
 * Both public methods keep only entries whose file type OutputAccessibility accepts. They throw
 * InvalidCaseException for a comparison type they do not handle.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lornetec.CompareRunner;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.CustomControls;
using Lornetec.Culture;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.SettingsUi.QuickCompareSettings;

public static class QuickCompareHelper
{
	/// <summary>
	/// Always empty, so redline lists built from it get the plain PDF redline label.
	/// </summary>
	private static readonly IReadOnlyCollection<FileExtension> _allRedlineOutputs = new List<FileExtension>();
	public const char FileTypeSeparator = ',';
	public const string CliRunParam = "run";

	/// <summary>
	/// Builds a new list of new entries on each call, so checking an entry in one returned list
	/// does not change any other list.
	/// </summary>
	private static List<QuickCompareOutputFiles> DocumentBaseFiles() => new()
	{
		new QuickCompareOutputFiles(CompareFileType.Original, IconProvider.DocxDocumentIcon, Lornetec.Culture.Settings.QuickCompare_Older),
		new QuickCompareOutputFiles(CompareFileType.Modified, IconProvider.DocxDocumentIcon, Lornetec.Culture.Settings.QuickCompare_Newer)
	};

	/// <summary>
	/// A final true argument makes an entry start checked. In each of these single-addition lists,
	/// that is the type-specific entry appended after the two base documents.
	/// </summary>
	private static IEnumerable<QuickCompareOutputFiles> GetAllWordOutputFiles() => DocumentBaseFiles().Concat(
	[
		new QuickCompareOutputFiles(CompareFileType.TrackChanges, IconProvider.DocxDocumentIcon, Lornetec.Culture.Settings.QuickCompare_TrackedChangesDocx_Label, true),
	]);

	private static IEnumerable<QuickCompareOutputFiles> GetAllPdfOutputFiles() => DocumentBaseFiles().Concat(
	[
		new QuickCompareOutputFiles(CompareFileType.ChangedPages, IconProvider.PdfDocumentIcon, Lornetec.Culture.Settings.QuickCompare_RedlineChangedPagesOnlyPdf_Label, true),
	]);

	/// <summary>
	/// Tracked changes is offered unchecked here, and the redline Word document is the one
	/// preselected.
	/// </summary>
	private static IEnumerable<QuickCompareOutputFiles> GetAllWordPlusPdfOutputFiles() => DocumentBaseFiles().Concat(
	[
		new QuickCompareOutputFiles(CompareFileType.TrackChanges, IconProvider.DocxDocumentIcon, Lornetec.Culture.Settings.QuickCompare_TrackedChangesDocx_Label),
		new QuickCompareOutputFiles(CompareFileType.RedlineDocx, IconProvider.DocxDocumentIcon, Lornetec.Culture.Settings.QuickCompare_RedlineDocx_Label, true),
	]);

	private static IEnumerable<QuickCompareOutputFiles> GetAllXlsxOutputFiles() => DocumentBaseFiles().Concat(
	[
		new QuickCompareOutputFiles(CompareFileType.Default, IconProvider.ExcelDocumentIcon, Lornetec.Culture.Settings.QuickCompare_RedlineXlsx_Label, true),
	]);

	private static IEnumerable<QuickCompareOutputFiles> GetAllPptxOutputFiles() => DocumentBaseFiles().Concat(
	[
		new QuickCompareOutputFiles(CompareFileType.Default, IconProvider.PowerPointDocumentIcon, Lornetec.Culture.Settings.QuickCompare_RedlinePptx_Label, true),
	]);

	/// <summary>
	/// Returns the plain PDF redline label when no formats are given. Otherwise it puts each
	/// distinct format once into the formatted label, in the order PDF, Word, Excel, then any
	/// other. For example, {Docx, Pdf, Docx} yields the representation of Pdf followed by that of
	/// Docx.
	/// </summary>
	internal static string RedlineLabelFor(IReadOnlyCollection<FileExtension> redlineOutputExtensions)
	{
		if (redlineOutputExtensions.Count == 0)
		{
			return Lornetec.Culture.Settings.QuickCompare_RedlinePdf_Label;
		}

		// OrderBy is stable, so formats that share rank 3 keep their input order.
		var formats = redlineOutputExtensions.Distinct()
			.OrderBy(static ext => ext is FileExtension.Pdf
				? 0 : ext is FileExtension.Docx ? 1 : ext is FileExtension.Xlsx ? 2 : 3)
			.Select(static e => e.ToRepr());
		return string.Format(CultureInfo.CurrentCulture, Lornetec.Culture.Settings.QuickCompare_RedlineFormats_Label, string.Join(", ", formats));
	}

	/// <summary>
	/// Only ChangedPages and DeparturesTable are looked for in extraTargets, and any other value is
	/// ignored. The extras are appended unchecked after the checked redline entry.
	/// </summary>
	private static List<QuickCompareOutputFiles> GetAllPdfRedlineOutputFiles(
		IReadOnlyCollection<FileExtension> redlineOutputExtensions, params CompareFileType[] extraTargets)
	{
		var outputs = DocumentBaseFiles().Concat(
		[
			new QuickCompareOutputFiles(CompareFileType.TrackChanges, IconProvider.DocxDocumentIcon, Lornetec.Culture.Settings.QuickCompare_TrackedChangesDocx_Label),
			new QuickCompareOutputFiles(CompareFileType.RedlineDocx, IconProvider.DocxDocumentIcon, Lornetec.Culture.Settings.QuickCompare_RedlineDocx_Label),
			new QuickCompareOutputFiles(CompareFileType.Redline, IconProvider.PdfDocumentIcon, RedlineLabelFor(redlineOutputExtensions), true),
		]).ToList();

		if (extraTargets.Contains(CompareFileType.ChangedPages))
		{
			outputs.Add(new(CompareFileType.ChangedPages, IconProvider.PdfDocumentIcon, Lornetec.Culture.Settings.QuickCompare_RedlineChangedPagesOnlyPdf_Label));
		}

		if (extraTargets.Contains(CompareFileType.DeparturesTable))
		{
			outputs.Add(new(CompareFileType.DeparturesTable, IconProvider.DocxDocumentIcon, Lornetec.Culture.Settings.QuickCompare_DeparturesTableDocx_Label));
		}

		return outputs;
	}

	private static IEnumerable<QuickCompareOutputFiles> GetAllDeparturesTableOutputFiles() => DocumentBaseFiles().Concat(
	[
		new QuickCompareOutputFiles(CompareFileType.DeparturesTable, IconProvider.DocxDocumentIcon, Lornetec.Culture.Settings.QuickCompare_DeparturesTableDocx_Label, true),
	]);

	private static IEnumerable<QuickCompareOutputFiles> GetAllPdfOutputFilesForSideBySide() => DocumentBaseFiles().Concat(
	[
		new QuickCompareOutputFiles(CompareFileType.SideBySide, IconProvider.PdfDocumentIcon, Lornetec.Culture.Settings.QuickCompare_SideBySidePdf_Label, true),
	]);

	/// <summary>
	/// Builds the full set of outputs for a comparison type without a descriptor. For Redline it
	/// passes no formats and both extras, so the PDF redline label, changed pages and the
	/// departures table are all offered.
	/// </summary>
	public static List<QuickCompareOutputFiles> GetAllOutputFilesForCompareType(ComparisonOutput outputType) => (outputType switch
	{
		ComparisonOutput.Lornetec => GetAllPdfOutputFilesForSideBySide(),
		ComparisonOutput.Redline => GetAllPdfRedlineOutputFiles(_allRedlineOutputs, CompareFileType.DeparturesTable, CompareFileType.ChangedPages),
		ComparisonOutput.RedlineDocx => GetAllWordPlusPdfOutputFiles(),
		ComparisonOutput.RedlinePowerpoint => GetAllPptxOutputFiles(),
		ComparisonOutput.RedlineExcel => GetAllXlsxOutputFiles(),
		ComparisonOutput.TrackChangesWord => GetAllWordOutputFiles(),
		ComparisonOutput.ChangedPages => GetAllPdfOutputFiles(),
		ComparisonOutput.DeparturesTable => GetAllDeparturesTableOutputFiles(),
		_ => throw new InvalidCaseException(outputType)
	}).Where(f => OutputAccessibility.IsFileTypeAccessible(f.FileType)).ToList();

	/// <summary>
	/// Adds ChangedPages to the descriptor's files when the formats are null or include PDF, and
	/// removes it otherwise. For example, formats {Docx} with files [DeparturesTable, ChangedPages]
	/// give [DeparturesTable], so only the departures-table extra is added.
	/// </summary>
	private static CompareFileType[] GetOutputFilesFromStarters(CompareDescriptor descriptor, IReadOnlyCollection<FileExtension>? redlineOutputExtensions) =>
		redlineOutputExtensions == null || redlineOutputExtensions.Contains(FileExtension.Pdf)
			? descriptor.Files.Append(CompareFileType.ChangedPages).Distinct().ToArray()
			: descriptor.Files.Where(static f => f != CompareFileType.ChangedPages).ToArray();

	/// <summary>
	/// Matches GetAllOutputFilesForCompareType except for Redline, where the descriptor's files and
	/// the requested formats choose the extras and the label. For the label, null formats are
	/// treated as empty.
	/// </summary>
	public static IList<QuickCompareOutputFiles> GetOutputFilesFromDescriptor(
		CompareDescriptor descriptor, IReadOnlyCollection<FileExtension>? redlineOutputExtensions = null) =>
		(descriptor.ComparisonType switch
		{
			ComparisonOutput.Lornetec => GetAllPdfOutputFilesForSideBySide(),
			ComparisonOutput.Redline => GetAllPdfRedlineOutputFiles(redlineOutputExtensions ?? _allRedlineOutputs,
				GetOutputFilesFromStarters(descriptor, redlineOutputExtensions)),
			ComparisonOutput.RedlineDocx => GetAllWordPlusPdfOutputFiles(),
			ComparisonOutput.RedlinePowerpoint => GetAllPptxOutputFiles(),
			ComparisonOutput.RedlineExcel => GetAllXlsxOutputFiles(),
			ComparisonOutput.TrackChangesWord => GetAllWordOutputFiles(),
			ComparisonOutput.ChangedPages => GetAllPdfOutputFiles(),
			ComparisonOutput.DeparturesTable => GetAllDeparturesTableOutputFiles(),
			_ => throw new InvalidCaseException(descriptor.ComparisonType)
		}).Where(f => OutputAccessibility.IsFileTypeAccessible(f.FileType)).ToList();
}
