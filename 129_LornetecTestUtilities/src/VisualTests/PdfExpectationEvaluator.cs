/*
 * Checks in NUnit tests that a newly produced PDF still matches a committed expectation PDF, using
 * a PdfComparer resolved from the IoC container. RegisterIocModules has to run on that container
 * before AssertNoVisualChanges, because the comparer and its comparison config are resolved from
 * it. Deletions are ignored, matches count only when their rounded styles differ, and any other
 * change fails the test with a side-by-side link and a copy command.
 */
using Lornetec.Ioc;
using Lornetec.PDF.Common;
using Lornetec.PDF.Compare;
using Lornetec.PDF.Compare.Changes;
using Lornetec.PDF.Compare.StylesDiff;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using NUnit.Framework;

namespace Lornetec.TestUtilities.VisualTests;

public sealed class PdfExpectationEvaluator
{
    private readonly IocContainer _container;

    public PdfExpectationEvaluator(IocContainer container)
    {
        _container = container;
    }

    public void RegisterIocModules()
    {
        RegisterIocModules(_container);
    }

    /// <summary>
    /// Static so a container can be set up without an evaluator; the instance overload passes its
    /// own container here.
    /// </summary>
    public static void RegisterIocModules(IocContainer container)
    {
        container.Load();
        container.Load(
            new PdfCompareModule()
        );

        // Enables style changes and matches in the comparer output, which IsStylingChange relies
        // on to find style-only differences.
        container.RegisterSingleton(() => new ComparisonAlgoConfig()
        {
            outputChangesV2Plus = Enabled.Enabled,
            includeStyleChanges = Enabled.Enabled,
            includeMatches = Enabled.Enabled,
            enableMoves = Enabled.Default,
        });
    }

    /// <param name="actualPdf">left side of comparison which corresponds to a newly produced input</param>
    /// <param name="expectedPdf">right side of comparison which is the committed and reviewed expectation</param>
    /// <param name="ignoreFontStyling">ignores colors and styles difference e.g. red font</param>
    /// <param name="onFailure">apply any exception-free additional action before throwing the last Assert so it falls back onto test classes for re-use</param>
    /// <param name="additionalErrorMessage">additional error message passed onto NUnit Assert.Fail</param>
    public void AssertNoVisualChanges(FilePath actualPdf, FilePath expectedPdf,
        bool ignoreFontStyling = false,
        Action? onFailure = null,
        string? additionalErrorMessage = null)
    {
        // The expected file is passed as the first argument and the actual file as the second.
        var changesToOriginal = _container.Get<PdfComparer>()
            .Compare(expectedPdf, actualPdf)
            .Changes.AssertNotNull().Changes;

        bool ChangeFilter(Change c) => IsNotExpectedChange(c, ignoreFontStyling);

        var unexpectedChanges = changesToOriginal.Where(ChangeFilter).ToList();

        // Built before the check so both the failure message and the success output can show it.
        var comparisonLink = ComparisonLaunchUtilities.BuildSideBySideLaunchLink(expectedPdf, actualPdf);

        if (unexpectedChanges.Any())
        {
            // Runs before Assert.Fail, which throws and would skip anything placed after it.
            onFailure?.Invoke();
            Assert.Fail($"The output contains unexpected changes ({unexpectedChanges.Count}): view under link: \n" +
                        $"{comparisonLink}\n" +
                        $"Run below command to accept changes, or run corresponding OverrideExpectation test:\n" +
                        $"cp \"{actualPdf}\" \"{expectedPdf}\"\n\n" +
                        $"{additionalErrorMessage}\n");
        }
        else
        {
            Console.WriteLine("No changes detected. View result under link: \n" + comparisonLink);
        }
    }

    private static bool IsNotExpectedChange(Change c, bool ignoreStyling = false)
    {
        // Delete never counts, a Match counts only when styling is checked and its styles differ,
        // and every other kind counts.
        return c.Kind switch
        {
            Change.ChangeKind.Match => !ignoreStyling && IsStylingChange(c),
            Change.ChangeKind.Delete => false,
            _ => true,
        };
    }

    private static bool IsStylingChange(Change c)
    {
        var aStyles = GetNames(c.StylesInfo?.StylesLeft);
        var bStyles = GetNames(c.StylesInfo?.StylesRight);
        // A null style list becomes an empty sequence, so it differs from an empty list, which
        // maps to one default entry.
        return !aStyles.EmptyIfNull().SequenceEqual(bStyles.EmptyIfNull());

        IEnumerable<(string name, double size)>? GetNames(IReadOnlyList<StyleOutput?>? styles)
        {
            // Missing colors default to "#000000" and missing sizes to 1, and sizes are rounded,
            // so 11.6 and 12.4 both compare as 12.
            return styles?.DefaultIfEmpty()
                .Select(s => (name: (s?.Color).NullIfEmpty() ?? "#000000", size: Math.Round(s?.Size ?? 1f)));
        }
    }
}
