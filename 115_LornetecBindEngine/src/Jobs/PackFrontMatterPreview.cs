using System.Text.Json;
using System.Text.Json.Nodes;
using Lornetec.Bind.Pdf.Assemble;
using Lornetec.Bind.Types;
using Lornetec.Bind.Engine.Views;

namespace Lornetec.Bind.Engine.Jobs;

/// <summary>
/// Pack template front matter preview for the pack command.
/// </summary>
public sealed class PackFrontMatterPreview
{
    private readonly Func<CancellationToken, Task<GenerateOptions?>> _options;
    private readonly FrontMatterPreview.Draw _draw = new();

    /// <param name="options">The backend's generator settings; null means unconfigured.</param>
    public PackFrontMatterPreview(Func<CancellationToken, Task<GenerateOptions?>> options) => _options = options;

    /// <summary>
    /// Draws a rule pack's front matter with blank sample case details, using
    /// the generator options supplied by the backend.
    /// </summary>
    /// <param name="r">The front matter preview coordinates.</param>
    /// <param name="ct">The cancellation.</param>
    public Task<FrontMatterPreviewDto> AskAsync(RulePacksFrontMatterPreviewRequest r, CancellationToken ct) =>
        _draw.AskAsync("a template's front matter", _ => Task.FromResult(Request(r.RulePack)), _options, r.Placeholders, ct);

    /// <summary>
    /// The request is rebuilt from the pack on every ask, and the lambda's own argument is ignored.
    /// </summary>
    private static AssemblyRequest Request(RulePack rulePack)
    {
        var m = SampleBundlePreview.Matter(JsonSerializer.SerializeToNode(rulePack, BindJson.Options)!.AsObject());
        // The case fields are blanked so the preview shows the template's layout without case
        // data.
        m["case"] = new JsonObject { ["caseTitle"] = "", ["claimNumber"] = "", ["court"] = "", ["parties"] = new JsonArray() };
        // This assumes the sample matter holds at least one bundle. With none, indexing [0] fails.
        m["bundles"]![0]!.AsObject()["details"] = new JsonObject { ["hearing"] = new JsonObject { ["type"] = "" }, ["bundleTitle"] = "", ["preparedBy"] = "", ["series"] = new JsonArray() };
        var q = ViewMatter.Of(m);
        return AssemblyRequests.FrontMatter(q, q.Bundle("sample")).Request;
    }
}
