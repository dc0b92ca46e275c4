/*
 * Holds a comparison's output: the redline file, the event registry and the settings applied.
 */
using Lornetec.Docx.Common.Settings;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Xlsx.ChangeList;

namespace Lornetec.Xlsx.Redline;

public record XlsxCompareResult(
    FilePath Redline,
    IEventRegistry Registry,
    ExcelRedlineSettings Settings);
