/*
 * Copies a PDF comparison's scroll map into a session temp file named scrollmap.json and writes
 * its change list to changes.json. It then bundles both temp files with the comparison id into a
 * CompareWindowTempFilesSet, which DisplayCompareResultWindowProcessor serves to the viewer. When
 * the settings hide changes, an empty change set is serialized in place of the response's change
 * file.
 */
using log4net;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareTool.CompareSelector;
using Lornetec.CompareTool.ComparisonPostProcessors;
using Lornetec.CompareTool.ComparisonProgress.MultipleComparisonProgress;
using Lornetec.Utilities.NetStandard;
using Lornetec.PDF.Compare.Changes;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Json;

namespace Lornetec.CompareTool.ComparisonPostProcessors;

public class CompareWindowTempFilesSetBuilder
{
  private readonly SessionTempFileFactory _tempFileFactory;
  private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

  public CompareWindowTempFilesSetBuilder(SessionTempFileFactory tempFileFactory)
  {
    _tempFileFactory = tempFileFactory;
  }

  public CompareWindowTempFilesSet Build(
    PreprocessedComparisonContext context,
    PdfCompareResponse response)
  {
    // scrollmap
    string comparisonId = context.Id.Value;
    // The scroll map text is copied as-is, and a missing file at ScrollMapPath makes
    // File.ReadAllText throw before any temp file exists.
    string serializedScrollMap =
      System.IO.File.ReadAllText((string)response.ScrollMapPath)
      .AssertNotNull();

    TempFile scrollmapTempFile = _tempFileFactory.FromFileName("scrollmap.json");
    IoTools.WriteAllText(scrollmapTempFile.FilePath, serializedScrollMap);

    // changelist
    string changelistJson = context.Settings.HideChanges ? ChangeSet.Build(Array.Empty<Change>()).ToJsonWithDefaultDecimalPlacesLimit() : System.IO.File.ReadAllText((string)response.ChangesPath);
    TempFile changelistTempFile = _tempFileFactory.FromFileName("changes.json");
    IoTools.WriteAllText(changelistTempFile.FilePath, changelistJson);

    // The lengths are read after both writes, so they show the sizes actually written.
    Log.Debug("Compare results were successfully written to files:" +
              $"\n[{changelistTempFile}][{changelistTempFile.Length}B]" +
              $"\n[{scrollmapTempFile}][{scrollmapTempFile.Length}B]");

    return new CompareWindowTempFilesSet(
      comparisonId,
      scrollmapTempFile,
      changelistTempFile);
  }
}
