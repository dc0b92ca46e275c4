/*
 * Checks what profiles.load returns and which profile document.clean ends up using. Each test
 * builds its own ShellHarness and sends queries through its transport. The resolved profile is
 * then read back from the ArtefactRegistry lineage of the handle that the clean returned. The
 * collection attribute keeps these tests sequential, because the harness sets the process-wide
 * ShellServices container and clears it again on dispose.
 */
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Lornetec.Sweeper.Types.Transport;
using Lornetec.Sweeper.UI;
using Xunit;
using static Lornetec.Sweeper.Tests.ShellDocuments;

namespace Lornetec.Sweeper.Tests;

/// <summary>profiles.load and the profile a document.clean resolves (the built-in profiles; nothing is stored).</summary>
[Collection(ShellCollection.Name)]
public class ShellProfileTests
{
    /// <summary>
    /// The lineage must come from the registry of the same harness that served the query, since a
    /// handle only means something to the registry that staged it.
    /// </summary>
    private static ArtefactLineage Lineage(ShellHarness shell, Newtonsoft.Json.Linq.JToken response) =>
        shell.Container.Scope.Resolve<ArtefactRegistry>().GetLineage(response["handle"]!.ToObject<ArtefactHandle>());

    [Fact]
    public async Task Profiles_load_lists_the_built_in_profiles_with_standard_as_default()
    {
        using var shell = new ShellHarness();

        var result = await shell.Query("profiles.load");

        Assert.Equal("built-in-standard", (string?)result["profiles"]!["defaultProfileId"]);
        var ids = result["profiles"]!["profiles"]!.Select(p => (string?)p["id"]).ToList();
        Assert.Equal(["built-in-standard", "built-in-preserve-regions", "built-in-preserve-tables"], ids);
    }

    [Fact]
    public async Task Clean_uses_the_requested_profile_or_else_the_default()
    {
        using var shell = new ShellHarness();

        var chosen = await shell.Clean("report.docx", MakeDocx(), "built-in-preserve-tables");
        // With no profile id the request carries a null ProfileId, so the clean falls back to the
        // default that profiles.load reports.
        var fallback = await shell.Clean("report.docx", MakeDocx());

        // The chosen clean is checked by its profile's display name and the fallback by its id, so
        // both lineage fields are covered.
        Assert.Equal("Preserve tables without changes", Lineage(shell, chosen.Response).ProfileName);
        Assert.Equal("built-in-standard", Lineage(shell, fallback.Response).ProfileId);
    }

    [Fact]
    public async Task Clean_with_an_unknown_profile_is_refused_and_stages_nothing()
    {
        using var shell = new ShellHarness();

        // An unknown profile makes the answer's handle IsNone, so Clean returns null for the
        // cleaned bytes.
        var (response, cleaned) = await shell.Clean("report.docx", MakeDocx(), "no-such-profile");

        Assert.Null(cleaned);
        // Assert.Single requires exactly one issue in the report, not just one among several.
        var issue = Assert.Single(response["report"]!["issues"]!);
        Assert.Equal("engine-error", (string?)issue["issue"]);
        Assert.Contains("no-such-profile", (string?)issue["message"]);
    }
}
