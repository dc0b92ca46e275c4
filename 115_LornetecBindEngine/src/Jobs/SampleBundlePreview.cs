/*
 * Builds a preview of a sample bundle for a given rule pack by running a real assembly on a
 * worker. Matter turns an embedded skeleton and the example matter into a draft matter JSON that
 * holds a single bundle, whose tree comes from the skeleton's sections. AskAsync wraps that matter
 * in a view and resolves template copies. It then writes the request and an empty search query
 * into a new scratch folder under the root and dispatches an assemble.bundle task. The task's JSON
 * result and PDF are adopted into the artefact store and reduced to page counts, a row count and
 * link or placeholder problems, and the scratch folder is removed whether or not the run succeeds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.Bind.Engine.Operations;
using Lornetec.Bind.Engine.Views;
using Lornetec.Bind.Engine.Workers;
using Lornetec.Bind.Pdf.Assemble;
using Lornetec.Bind.Worker.Contracts;
using Lornetec.Bind.Text;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Jobs;

/// <summary>
/// The builder's preview of the Sample bundle. The seed's case matter is put under the stored rule pack and
/// assembled by a worker task in scratch space. The result is the PDF's hash, the page counts, the document rows
/// and the link and placeholder problems found.
/// </summary>
public sealed class SampleBundlePreview
{
    private readonly string _root;
    private readonly TaskRunner _run;
    /// <summary>
    /// Optional template source handed to GenerateOptions.Templates; when null, the options get no
    /// template source.
    /// </summary>
    private readonly Func<string, PaperSize, CancellationToken, Task<byte[]>>? _templates;

    /// <summary>
    /// Used both as the id of the one bundle Matter writes and as the key AskAsync looks up with
    /// view.Bundle, so the two must agree.
    /// </summary>
    public const string BundleId = "sample";

    public SampleBundlePreview(string root, TaskRunner run, Func<string, PaperSize, CancellationToken, Task<byte[]>>? templates = null)
    {
        _root = root;
        _run = run;
        _templates = templates;
    }

    /// <summary>The seed's case matter, with the stored rule pack standing for the built-in reference pack.</summary>
    public async Task<SampleBundlePreviewDto> AskAsync(JsonObject rulePack, CancellationToken ct)
    {
        // Clear removes the whole root; Directory.CreateDirectory below recreates every missing
        // parent folder, so the tmp path still resolves.
        Clear();
        var view = ViewMatter.Of(Matter(rulePack));
        var request = AssemblyRequests.Sample(view, view.Bundle(BundleId), "Sample document");
        var options = new GenerateOptions(_root, new NoSources(), _run, "") { Templates = _templates };
        // copies may come back null, in which case no extra task input is attached below.
        var (requestWithCopies, copies) = await TemplateCopies.ResolveAsync(request, options, ct).ConfigureAwait(false);

        var store = new ArtefactStore(_root);
        // The Guid in "N" form gives 32 hex digits without hyphens, and the same string names the
        // folder and the task.
        var scratch = "sample-" + Guid.NewGuid().ToString("N");
        var dir = Path.Combine(_root, "tmp", scratch);
        try
        {
            Directory.CreateDirectory(dir);
            var requestPath = Path.Combine(dir, "request.json");
            var termsPath = Path.Combine(dir, "terms.json");
            // The task inputs are hashed from these exact bytes, so the files written next must
            // hold the same bytes.
            var requestBytes = VerifyJson.Bytes(requestWithCopies);
            // An empty criteria list with both flags false, so the assembly runs with no search
            // terms.
            var termsBytes = VerifyJson.Bytes(new CompiledQuery(Array.Empty<Criterion>(), false, false));
            await File.WriteAllBytesAsync(requestPath, requestBytes, ct).ConfigureAwait(false);
            await File.WriteAllBytesAsync(termsPath, termsBytes, ct).ConfigureAwait(false);

            var inputs = copies is null ? Array.Empty<TaskInput>() : new[] { copies };
            // Gives a 60-second limit and points the worker's outDir at the scratch folder.
            var spec = TaskSpec.Of(scratch, "assemble.bundle", TimeSpan.FromSeconds(60), new Dictionary<string, string> { ["outDir"] = dir },
                new[] { new TaskInput(HashHex(requestBytes), requestPath), new TaskInput(HashHex(termsBytes), termsPath) }.Concat(inputs).ToArray());
            var outcome = await _run(new DispatchRequest(spec, PriorityClass.P0), ct, null).ConfigureAwait(false);
            TaskOutput pdf, json;
            switch (outcome)
            {
                // Only a completion with exactly two outputs is accepted: the first is read as the
                // JSON result and the second as the PDF. One or three outputs fall to the default
                // branch and throw.
                case TaskEvent.Completed done when done.Outputs is { Length: 2 } reported:
                    json = reported[0];
                    pdf = reported[1];
                    break;
                // A failure keyed "cancelled" becomes OperationCanceledException; any other
                // failure throws InvalidOperationException below.
                case TaskEvent.Failed failed when failed.ErrorKey == "cancelled":
                    throw new OperationCanceledException();
                default:
                    throw new InvalidOperationException($"assemble.bundle of the sample ended {outcome}");
            }

            AssemblyResult result;
            // Adopt returns the key that OpenRead takes, so the result is read from the store and
            // not from the scratch folder that is about to be removed.
            await using (var resultStream = store.OpenRead(store.Adopt(json)))
                result = VerifyJson.Read<AssemblyResult>(resultStream);
            // Front matter includes the cover, so with 5 front-matter pages and 1 cover page the
            // index count is 4. Rows counts only entries that carry a document, which leaves
            // placeholders out. Only linkTarget and templateToken findings are kept, with
            // templateToken reported as Placeholder and a null detail as "".
            return new SampleBundlePreviewDto
            {
                Sha256 = store.Adopt(pdf),
                CoverPages = result.CoverPages,
                IndexPages = result.FrontMatterPages - result.CoverPages,
                Pages = result.PageCount,
                Rows = result.Entries.Count(x => x.Document is not null),
                Problems = result.Verification.Findings.Where(f => f.Kind is "linkTarget" or "templateToken")
                    .Select(f => new SampleBundleProblemDto { Kind = f.Kind == "linkTarget" ? SampleBundleProblemKind.LinkTarget : SampleBundleProblemKind.Placeholder, Page = f.Page, Detail = f.Detail ?? "" }).ToArray(),
            };
        }
        finally
        {
            // Runs after success, a failed task and cancellation alike.
            EngineScratch.Remove(dir);
        }
    }

    /// <summary>
    /// Builds the same options that AskAsync builds inline.
    /// </summary>
    public static GenerateOptions OptionsFor(string root, TaskRunner run, Func<string, PaperSize, CancellationToken, Task<byte[]>>? templates) =>
        new(root, new NoSources(), run, "") { Templates = templates };

    /// <summary>The bundle on disk belongs to the builder and is replaced at its save; there is nothing here to keep.</summary>
    public void Clear()
    {
        EngineScratch.Remove(_root);
    }

    private static string HashHex(byte[] bytes) => Sha256Hex.Of(bytes);

    /// <summary>
    /// The draft-styled matter for the pack: the seed's case (title, claim number, court, parties) taken from the
    /// skeleton's details for the pack's jurisdiction, and the skeleton's sections as the bundle's tree, where filed
    /// entries become library documents and the others placeholders or removals.
    /// </summary>
    internal static JsonObject Matter(JsonObject rulePack)
    {
        // The seed is deep-cloned so the shared ExampleMatter value is never changed.
        var skeleton = skeletonJson.Value;
        var seed = Views.RevisionPreviews.ExampleMatter.Value.DeepClone().AsObject();
        var sections = new JsonArray();
        // One counter for every entry in every section, so ids run across sections: two entries in
        // the first section give se-1 and se-2, and the next section starts at se-3.
        int row = 0;
        // ToArray runs Entry for every entry right away, filling sections and row before sections
        // is stored as the library.
        var trees = new JsonArray(MatterJson.Objects(skeleton, "sections").Select((s, i) => (JsonNode)Section(s, $"ss-{i + 1}")).ToArray());
        var details = Selected(skeleton, MatterJson.Str(rulePack, "jurisdiction") ?? "");
        var detailsBody = new JsonObject();
        foreach (var key in new[] { "caseTitle", "claimNumber", "court", "parties" })
        {
            // A key the details lack is stored as null; each moved key is removed, so the rest of
            // the details become the bundle's details.
            detailsBody[key] = details[key]?.DeepClone();
            details.Remove(key);
        }

        JsonObject Section(JsonObject s, string id) => new()
        {
            ["id"] = id,
            ["title"] = MatterJson.Str(s, "title"),
            ["children"] = new JsonArray(MatterJson.Objects(s, "entries").Select(x => (JsonNode)Entry(x)).ToArray()),
        };
        // A placeholder still uses up a row number, so the sd- ids of library documents can skip
        // numbers.
        JsonObject Entry(JsonObject e)
        {
            row++;
            var state = MatterJson.Str(e, "state");
            if (state == "placeholder")
                return new JsonObject { ["id"] = $"se-{row}", ["title"] = MatterJson.Str(e, "title"), ["state"] = "placeholder" };
            // Each non-placeholder entry gets a library document with empty source, path and hash,
            // version 1 adopted and its page count taken from "pages".
            sections.Add(new JsonObject
            {
                ["id"] = $"sd-{row}",
                ["sourceId"] = "",
                ["title"] = MatterJson.Str(e, "title"),
                ["date"] = MatterJson.Str(e, "date"),
                ["source"] = new JsonObject { ["kind"] = "local", ["path"] = "" },
                ["versions"] = new JsonArray(new JsonObject { ["version"] = 1, ["sha256"] = "" }),
                ["adoptedVersion"] = 1,
                ["pageCount"] = MatterJson.Int(e, "pages"),
                ["ocr"] = "notNeeded",
            });
            var state2 = new JsonObject { ["id"] = $"se-{row}", ["documentId"] = $"sd-{row}", ["state"] = "included", ["sourceVersion"] = 1 };
            // Struck entries become strike-outs by direction, withdrawn ones become gaps; any
            // other state, including a missing one, stays included.
            if (state is "struck" or "withdrawn")
            {
                state2["state"] = "removed";
                state2["removalKind"] = state == "struck" ? "strikeOut" : "gap";
                state2["removalReason"] = state == "struck" ? "byDirection" : "withdrawn";
            }
            return state2;
        }

        seed["case"] = detailsBody;
        seed["library"] = sections;
        // Read before the bundles are replaced; First throws if the seed has no bundle, and its
        // audienceId is carried into the new bundle.
        var bundles = MatterJson.Objects(seed, "bundles");
        seed["bundles"] = new JsonArray(new JsonObject
        {
            ["id"] = BundleId,
            ["name"] = MatterJson.Str(details, "bundleTitle"),
            ["state"] = "draft",
            ["rulePackId"] = MatterJson.Str(rulePack, "id"),
            ["details"] = details,
            ["audienceId"] = MatterJson.Str(bundles.First(), "audienceId"),
            ["finals"] = new JsonArray(),
            ["root"] = new JsonObject { ["id"] = "root", ["title"] = MatterJson.Str(details, "bundleTitle"), ["children"] = trees },
        });
        // Cloned because a JsonNode can have only one parent, and the caller keeps its rule pack.
        seed["rulePacks"] = new JsonArray(rulePack.DeepClone());
        foreach (var key in new[] { "assignedIdentifiers", "terms", "marks", "operations", "records" })
            seed[key] = new JsonArray();
        return seed;
    }

    /// <summary>The skeleton's details for the jurisdiction: the first matching it exactly or, for a prefix, by its start; else the last.</summary>
    private static JsonObject Selected(JsonObject skeleton, string jurisdiction)
    {
        // An empty details list makes details[^1] throw, and a chosen entry without "shown" fails
        // on the null-forgiving access.
        var details = MatterJson.Objects(skeleton, "details").ToList();
        return (details.FirstOrDefault(d =>
        {
            var j = MatterJson.Str(d, "jurisdiction");
            // Entries without a jurisdiction never match. With prefix set, an entry "uk" matches
            // "uk-ew"; without prefix, only "uk" matches.
            return j is not null && (MatterJson.Bool(d, "prefix") ? jurisdiction.StartsWith(j, StringComparison.Ordinal) : jurisdiction == j);
        }) ?? details[^1])["shown"]!.DeepClone().AsObject();
    }

    /// <summary>The skeleton the assembly operations preview: title, parties, claim number, contested texts and sections.</summary>
    private static readonly Lazy<JsonObject> skeletonJson = new(() =>
    {
        // Lazy loads and parses the resource once, on first use, and its default mode lets only
        // one thread run the loader.
        using var stream = typeof(SampleBundlePreview).Assembly.GetManifestResourceStream("Lornetec.Bind.Engine.Jobs.SampleBundle.json")
            ?? throw new InvalidOperationException("sampleBundle.json is not embedded");
        return System.Text.Json.Nodes.JsonNode.Parse(stream)!.AsObject();
    });

    private sealed class NoSources : IPreparedSources
    {
        /// <summary>
        /// Returns null for every document and version, so no library document has a prepared
        /// source.
        /// </summary>
        public PreparedSource? Find(LibraryDocument document, int version) => null;
    }
}
