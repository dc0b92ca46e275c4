/*
 * Turns the spreadsheet compare settings into a storage record whose values are all nullable. From
 * copies each value across and passes the compare type enum through
 * MigrationUtils.ConvertEquivalent into its V2 storage enum.
 */
using Lornetec.CompareTool.Profiles.Migration;
using Lornetec.Docx.Common.Settings;
namespace Lornetec.CompareTool.Profiles.Serialization.V2;

public record ExcelRedlineSettingsDtoV2
{
    public ExcelRedlineCompareTypeDtoV2? RedlineCompareType { get; set; }

    public bool? FormulaChangeNotesVisible { get; set; }

    public bool? DetectColumnEdits { get; set; }

    public bool? DetectRowEdits { get; set; }

    /// <summary>
    /// The cell-edit limit and IsExcelMaximumChangesPerSheetEnabled are stored as separate values,
    /// so a saved limit can be present while the flag is false.
    /// </summary>
    public int? MaximumCellEditsPerSheet { get; set; }

    public bool? ShowMatchesInGreyscale { get; set; }

    public bool? IsExcelMaximumChangesPerSheetEnabled { get; set; }

    /// <summary>
    /// Storage form of the spreadsheet settings (the markup settings are not stored).
    /// </summary>
    public static ExcelRedlineSettingsDtoV2 From(ExcelRedlineSettings settings)
    {
        return new ExcelRedlineSettingsDtoV2
        {
            RedlineCompareType = MigrationUtils.ConvertEquivalent<ExcelRedlineCompareType, ExcelRedlineCompareTypeDtoV2>(settings.RedlineCompareType),
            FormulaChangeNotesVisible = settings.FormulaChangeNotesVisible,
            DetectColumnEdits = settings.DetectColumnEdits,
            DetectRowEdits = settings.DetectRowEdits,
            MaximumCellEditsPerSheet = settings.MaximumCellEditsPerSheet,
            ShowMatchesInGreyscale = settings.ShowMatchesInGreyscale,
            IsExcelMaximumChangesPerSheetEnabled = settings.IsExcelMaximumChangesPerSheetEnabled,
        };
    }
}
