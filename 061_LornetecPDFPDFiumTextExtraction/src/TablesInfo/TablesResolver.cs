/*
 * Holds table rectangles found by an external tables service for a left and a right document,
 * keyed by page index. A detection run calls the service for one or both files, groups the
 * returned matches by page and replaces the stored dictionary for that side. GetTables then reads
 * the latest stored results and returns the page's rectangles, or an empty array when none are
 * stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.TablesApi;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.PDFiumTextExtraction.TablesInfo;

public class TablesResolver
{
    private readonly TablesApiClient tablesApiClient;

    /// <summary>
    /// Start empty, so GetTables returns no rectangles until a detection run has replaced these.
    /// </summary>
    private Dictionary<int, List<TableMatch>> leftTables;
    private Dictionary<int, List<TableMatch>> rightTables;

    public TablesResolver(TablesApiClient tablesApiClient)
    {
        this.tablesApiClient = tablesApiClient;

        leftTables = new Dictionary<int, List<TableMatch>>();
        rightTables = new Dictionary<int, List<TableMatch>>();
    }

    public Rectangle[] GetTables(Side? side, int pageIndex)
    {
        // A null side falls to the default branch and yields an empty array.
        switch (side)
        {
            case Side.Left:
                return GetTablesForPage(pageIndex, leftTables);

            case Side.Right:
                return GetTablesForPage(pageIndex, rightTables);

            default:
                return Array.Empty<Rectangle>();
        }
    }

    /// <summary>
    /// Each match's rectangle is rebuilt from its four edges as a Rectangle; a page missing from
    /// the dictionary gives an empty array.
    /// </summary>
    private static Rectangle[] GetTablesForPage(int pageIndex, Dictionary<int, List<TableMatch>> sidedTables) =>
        sidedTables.TryGetValue(pageIndex, out var tableMatches)
            ? tableMatches.Select(t => t.Rectangle).Select(r =>
                Rectangle.FromEdges(r.Left, r.Right, r.Top, r.Bottom)).ToArray()
            : Array.Empty<Rectangle>();

    public void RunTablesDetection(string leftFilePath, string rightFilePath, string comparisonId, string accountId)
    {
        // The async calls run on the thread pool, so their continuations have no caller
        // synchronization context to resume on while Result blocks here.
        var callTask = Task.Run(() => CallTablesApi(leftFilePath, rightFilePath, comparisonId, accountId));

        leftTables = DictionaryFromTablesApiResult(callTask.Result.Item1);
        rightTables = DictionaryFromTablesApiResult(callTask.Result.Item2);
    }

    public async Task RunTablesDetection(string filePath, Side side, string comparisonId, string accountId)
    {
        var callResult = await tablesApiClient.Call(filePath, comparisonId, accountId);
        var tablesDictionary = DictionaryFromTablesApiResult(callResult);

        // Any side other than Left replaces the right-hand results.
        if (side == Side.Left)
        {
            leftTables = tablesDictionary;
        }
        else
        {
            rightTables = tablesDictionary;
        }
    }

    private async Task<Tuple<TablesApiCallResult, TablesApiCallResult>> CallTablesApi(string leftFilePath,
        string rightFilePath, string comparisonId, string accountId)
    {
        // The left request is started before the right one is awaited, so both requests are in
        // flight together; the tuple still comes back as (left, right).
        var leftTablesApiTask = tablesApiClient.Call(leftFilePath, comparisonId, accountId);

        var rightTablesApiResult = await tablesApiClient.Call(rightFilePath, comparisonId, accountId)
            .ConfigureAwait(true);

        var leftTablesApiResult = await leftTablesApiTask
            .ConfigureAwait(true);

        return new Tuple<TablesApiCallResult, TablesApiCallResult>(leftTablesApiResult, rightTablesApiResult);
    }

    /// <summary>
    /// Each page index becomes a key whose value holds that page's matches.
    /// </summary>
    private static Dictionary<int, List<TableMatch>> DictionaryFromTablesApiResult(TablesApiCallResult result) =>
        result.Tables.GroupBy(x => x.PageIndex).DictionaryFromGrouping();
}
