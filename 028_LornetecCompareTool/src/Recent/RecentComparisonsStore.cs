/*
 * Keeps recent comparisons under one settings-store key. UpdateStore puts the new comparison
 * first, drops older entries matching it, caps the list at RecentComparesList.Limit and saves it
 * as JSON. GetAll reads the list back newest first.
 */
using Lornetec.CompareRunner;
using Lornetec.CompareTool.Configuration;
using Lornetec.Json;
using Lornetec.LocalStorage;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.Recent;

public class RecentComparisonsStore
{
    private const string StoreKey = "Desktop.RecentComparisons";

    private readonly SqliteDbFacade _sqliteDbFacade;

    public RecentComparisonsStore(SqliteDbFacade sqliteDbFacade)
    {
        _sqliteDbFacade = sqliteDbFacade;
    }

    public void UpdateStore(
        IEnumerable<RecentComparison> currentList,
        string fileLeft,
        string fileRight,
        OcrUiOption ocrSelected,
        ComparisonOutput outputSelected)
    {
        var lastEntry = new RecentComparison
        {
            FilePathLeft = (FilePath)fileLeft,
            FilePathRight = (FilePath)fileRight,
            OcrMode = ocrSelected,
            ComparisonOutput = outputSelected.ToDto(),
            Timestamp = DateTime.Now,
        };
        // The comparison uses record equality with the timestamp overwritten. An older entry whose
        // other members all equal the new entry's counts as a duplicate and is dropped.
        var castCurrentListRecommended = currentList.Where<RecentComparison>(c => c with { Timestamp = lastEntry.Timestamp } != lastEntry);
        // Take runs after Concat, so the new entry survives together with at most nine older ones.
        var desiredList =
            RecentComparesList.FromCompares(new[] { lastEntry }.Concat(castCurrentListRecommended)
                .Take(RecentComparesList.Limit));
        _sqliteDbFacade.UpdateSettingsStore(StoreKey, desiredList.ToJson());
    }

    public RecentComparesList GetAll()
        => RecentComparesList.FromString(_sqliteDbFacade.QuerySettingsStore(StoreKey));
}
