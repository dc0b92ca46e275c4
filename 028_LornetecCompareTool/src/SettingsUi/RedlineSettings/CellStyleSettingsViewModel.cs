/*
 * Holds the table-cell highlight choices for insert, delete, merge and split on a settings screen.
 * Each choice is an entry from a list built from every TableCellColorPalette value. Until a choice
 * is set, its getter returns the matching palette default from RedlineSettings.
 * UpdateFromRedlineSettings maps stored colors onto list entries, and each real change raises
 * SettingsChangedEventHandler.
 */
using System.Collections.Generic;
using System.Drawing;
using CommunityToolkit.Mvvm.ComponentModel;
using Lornetec.Docx.Common.Settings;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.CompareTool.SettingsUi.RedlineSettings;

public class CellStyleSettingsViewModel : ObservableRecipient
{
	/// <summary>
	/// Built once per instance. Both FindCellOption overloads search only this list, so it must
	/// hold every palette value.
	/// </summary>
	public IReadOnlyList<CellColorInfo> CellColorOptions { get; private set; } = CreateCellColorOptions();

	private CellColorInfo? _cellIns;
	private CellColorInfo? _cellDel;
	private CellColorInfo? _cellMerge;
	private CellColorInfo? _cellSplit;

	/// <summary>
	/// Raised only when SetProperty reports that the value actually changed, so assigning the same
	/// entry again raises nothing.
	/// </summary>
	public EventHandler? SettingsChangedEventHandler;

	public CellStyleSettingsViewModel() {
	}

	public CellColorInfo SelectedCellIns
	{
		// While _cellIns is null, the default is looked up on every read and never stored, so no
		// change event fires for it.
		get => _cellIns ?? FindCellOption(Lornetec.Docx.Common.Settings.RedlineSettings.CellInsertDefault);
		set
		{
			if (SetProperty(ref _cellIns, value)) {
				OnSelectedSettingsChanged();
			}
		}
	}

	public CellColorInfo SelectedCellDel
	{
		get => _cellDel ?? FindCellOption(Lornetec.Docx.Common.Settings.RedlineSettings.CellDeleteDefault);
		set
		{
			if (SetProperty(ref _cellDel, value)) {
				OnSelectedSettingsChanged();
			}
		}
	}

	public CellColorInfo SelectedCellMerge
	{
		get => _cellMerge ?? FindCellOption(Lornetec.Docx.Common.Settings.RedlineSettings.CellMergeDefault);
		set
		{
			if (SetProperty(ref _cellMerge, value)) {
				OnSelectedSettingsChanged();
			}
		}
	}

	public CellColorInfo SelectedCellSplit
	{
		get => _cellSplit ?? FindCellOption(Lornetec.Docx.Common.Settings.RedlineSettings.CellSplitDefault);
		set
		{
			if (SetProperty(ref _cellSplit, value)) {
				OnSelectedSettingsChanged();
			}
		}
	}

	private void OnSelectedSettingsChanged() => SettingsChangedEventHandler?.Invoke(this, EventArgs.Empty);

	private static List<CellColorInfo> CreateCellColorOptions() => Enum.GetValues<TableCellColorPalette>()
		.Select(CellColorInfo.From)
		.ToList();

	/// <summary>
	/// Tries an exact color match first, then the closest listed color. The First call cannot fail
	/// because that color was taken from the same list.
	/// </summary>
	private CellColorInfo FindCellOption(Color color)
	{
		var option = CellColorOptions.FirstOrDefault(opt => opt.Color == color);
		if (option is not null) {
			return option;
		}

		Assert.That(color != Color.Empty, "color != Color.Empty");

		var nearestNeighbourColor = color.NearestNeighbour(CellColorOptions.Select(opt => opt.Color));
		var nearestNeighbour = CellColorOptions.First(opt => opt.Color == nearestNeighbourColor);
		return nearestNeighbour;
	}

	private CellColorInfo FindCellOption(TableCellColorPalette palette) => CellColorOptions.First(opt => opt.CellColorPalette == palette);

	/// <summary>
	/// A null settings object leaves the current choices as they are. Otherwise the four
	/// assignments can raise the change event up to four times.
	/// </summary>
	public void UpdateFromRedlineSettings(Lornetec.Docx.Common.Settings.RedlineSettings? settings)
	{
		if (settings == null) {
			return;
		}

		SelectedCellIns = FindCellOption(settings.CellInsert.HighlightColor);
		SelectedCellDel = FindCellOption(settings.CellDelete.HighlightColor);
		SelectedCellMerge = FindCellOption(settings.CellMerge.HighlightColor);
		SelectedCellSplit = FindCellOption(settings.CellSplit.HighlightColor);
	}
}
