/*
 * Verifies a range of pages by comparing an original PDF with an output PDF under a JSON request,
 * after checking the inputs and options. It runs the enabled checks on a worker thread inside a
 * work folder under outDir. The result is stamped with the request's SHA-256 and written as JSON,
 * which becomes the task's single output.
 */
using System.Globalization;
using Lornetec.Bind.Pdf;
using Lornetec.Bind.Text;
using Lornetec.Bind.Worker.Contracts;
using UglyToad.PdfPig.Core;

namespace Lornetec.Bind.Worker;

internal static class VerifyPagesTask
{
    public const string From = "from";
    public const string To = "to";

    public static async Task<TaskEvent.Completed> RunAsync(
        TaskSpec spec, Action<int, int> progress, CancellationToken ct)
    {
        if (spec.Inputs.Length != 3)
            throw new TaskFailure("internal", "verify.pages needs original, output and request inputs", null, null);
        if (!spec.Options.TryGetValue("outDir", out string? outDir))
            throw new TaskFailure("internal", "verify.pages needs an outDir", null, null);

        int from = FakeOptions.Number(spec, From, 1);
        int to = FakeOptions.Number(spec, To, from);
        // The range is inclusive and "to" defaults to "from", so to - from >= 20 caps it at 20
        // pages: 1..20 passes, but 1..21 fails.
        if (from < 1 || to < from || to - from >= 20)
            throw new TaskFailure("internal",
                $"verify.pages takes 1 to 20 pages, not {from}..{to}", null, null);

        Directory.CreateDirectory(outDir);

        byte[] requestBytes = await StoredFile.ReadAllBytesAsync(spec.Inputs[2].Path, ct).ConfigureAwait(false);
        var request = VerifyJson.Read<VerifyRequest>(new MemoryStream(requestBytes, false));
        var context = new VerifyContext(Handle(spec.Inputs[0]), Handle(spec.Inputs[1]),
            request.Plan, request.AppliedTerms, request.TermExempt);

        // Without a "checks" option every check runs; otherwise ids split on commas must match
        // exactly, so an unknown id adds nothing.
        IReadOnlyList<IVerificationCheck> enabled = !spec.Options.TryGetValue("checks", out string? only)
            ? Verifier.Checks
            : [.. Verifier.Checks.Where(check => only.Split(',').Contains(check.Id))];
        var throttle = new ProgressThrottle(progress);
        try
        {
            using var work = new WorkFolder(outDir);
            VerificationPart part;
            try
            {
                // Cancellation reaches the verifier only through ct, since Task.Run gets
                // CancellationToken.None.
                part = await Task.Run(() =>
                {
                    return Verifier.Run(context, new PageRange(from, to), work.Path, ct,
                        throttle.Report, enabled);
                }, CancellationToken.None).ConfigureAwait(false) with { RequestHash = Sha256Hex.Of(requestBytes) };
            }
            catch (Exception e) when (e is InvalidDataException or PdfDocumentFormatException or ArgumentOutOfRangeException)
            {
                // These three exception types mean unreadable input and are reported as "corrupt";
                // any other exception propagates unchanged.
                throw new TaskFailure("corrupt", $"{e.GetType().Name}: {e.Message}", null, null);
            }
            throttle.Finish();
            // Task id and range in the name keep different ranges from overwriting each other.
            string output = Path.Combine(outDir,
                $"{spec.TaskId}-verify-{from.ToString(CultureInfo.InvariantCulture)}-{to.ToString(CultureInfo.InvariantCulture)}.json");
            await using (var file = File.Create(output))
            {
                VerifyJson.Write(part, file);
            }
            return new TaskEvent.Completed(spec.TaskId, [TaskOutput.Of(output)], Array.Empty<string>());
        }
        finally
        {
            throttle.Dispose();
        }
    }

    private static PdfHandle Handle(TaskInput input) => new PdfHandle(input.Path, input.Hash);
}
