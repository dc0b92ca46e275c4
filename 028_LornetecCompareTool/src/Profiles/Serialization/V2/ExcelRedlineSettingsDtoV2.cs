namespace Lornetec.CompareTool.Profiles.Serialization.V2;

/// <summary>
/// Every setting is nullable, so a profile that omits a field keeps it unset rather than forcing
/// false or zero.
/// </summary>
public record ExcelRedlineSettingsDtoV2
{
    public ExcelRedlineCompareTypeDtoV2? RedlineCompareType { get; set; }

    public bool? FormulaChangeNotesVisible { get; set; }

    public bool? DetectColumnEdits { get; set; }

    public bool? DetectRowEdits { get; set; }

    /// <summary>
    /// Null means no limit was stored, which is distinct from zero.
    /// </summary>
    public int? MaximumCellEditsPerSheet { get; set; }

    public bool? ShowMatchesInGreyscale { get; set; }

    public bool? IsExcelMaximumChangesPerSheetEnabled { get; set; }
}
