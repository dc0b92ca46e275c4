using Lornetec.Bind.Pdf.Assemble;
using Lornetec.Bind.Worker.Contracts;
using System.Security.Cryptography;

namespace Lornetec.Bind.Worker;

// export.write, the 10.2 S6 worker task, which uses qpdf lifecycle code.
// The task ID and output directory come from the broker.
//
// The output is one PDF per '|'-separated group of the pages option, or a single PDF for the from/to
// range when pages is absent. The options from and to are the inclusive page range; protect=true
// requests encryption.
internal static class ExportWriteTask
{
    /// <summary>
    /// Each group is written to the same scratch file and then renamed to its final name, so outDir
    /// only ever holds finished exports. Outputs are listed in group order.
    /// </summary>
    public static TaskEvent.Completed Run(TaskSpec spec, CancellationToken ct)
    {
        if (spec.Inputs.Length != 1)
        {
            throw new TaskFailure("internal", "export.write needs the verified output");
        }
        if (!spec.Options.TryGetValue("outDir", out var outDir))
        {
            throw new TaskFailure("internal", "export.write needs an outDir");
        }
        // pages is a '|'-separated list of groups of comma-separated inclusive runs; it takes
        // precedence over from and to.
        string? runs = spec.Options.GetValueOrDefault("pages");
        int? from = Number(spec, "from");
        int? to = Number(spec, "to");
        // Number yields null for a missing or non-integer value, so from="x" counts as absent. to
        // may stay null.
        if (from is null && runs is null)
        {
            throw new TaskFailure("internal", "export.write needs from or pages");
        }
        Directory.CreateDirectory(outDir);
        ct.ThrowIfCancellationRequested();
        WatermarkRule? watermark = null;
        // An empty watermark option means no watermark.
        if (spec.Options.TryGetValue("watermark", out var text) && text.Length > 0)
        {
            watermark = new WatermarkRule(text);
        }
        OutputProtection? protection = null;
        // Only the exact value "true" turns on encryption. A missing secret gives an empty user
        // password. The owner password is 48 hex characters from 24 fresh random bytes, and it is
        // not kept.
        if (Flag(spec, "protect"))
        {
            // The user password comes from spec.Secret (the pixel_server_broker JSON secret field),
            // never the command line.
            protection = new OutputProtection(spec.Secret ?? "", Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(24)))
            {
                AllowPrint = Flag(spec, "allowPrint"),
                AllowCopy = Flag(spec, "allowCopy"),
                // allowEdit controls both editing and annotating. Absent flags stay false.
                AllowModify = Flag(spec, "allowEdit"),
                AllowAnnotate = Flag(spec, "allowEdit"),
            };
        }
        using var work = new WorkFolder(outDir);
        var files = new List<TaskOutput>();
        // A null group stands for the from/to range. For "1-3,5-5|7-9" there are two groups: [1-3,
        // 5-5] and [7-9].
        var groups = runs is null
            ? new List<List<PageRun>?>(1) { null }
            : runs.Split('|').Select(group =>
            {
                try
                {
                    return group.Split(',').Select(run =>
                    {
                        // Each run needs exactly one '-'. So "5", "-2" and an empty group such as
                        // the tail of "1-2|" all fail.
                        if (run.Split('-') is not [var a, var b])
                        {
                            throw new FormatException(run);
                        }
                        return new PageRun(int.Parse(a, System.Globalization.CultureInfo.InvariantCulture),
                            int.Parse(b, System.Globalization.CultureInfo.InvariantCulture));
                    }).ToList();
                }
                catch (FormatException)
                {
                    throw new TaskFailure("internal", "export.write pages '" + group + "'");
                }
            }).ToList<List<PageRun>?>();
        for (int i = 0; i < groups.Count; i++)
        {
            ct.ThrowIfCancellationRequested();
            string tmp = Path.Combine(work.Path, "export.pdf");
            // One group gives "<TaskId>.export.pdf". Several give "<TaskId>.0.export.pdf",
            // "<TaskId>.1.export.pdf" and so on.
            string name = groups.Count == 1 ? spec.TaskId + ".export.pdf"
                : spec.TaskId + "." + i.ToString(System.Globalization.CultureInfo.InvariantCulture) + ".export.pdf";
            string final = Path.Combine(outDir, name);
            using (var target = File.Create(tmp))
            {
                if (groups[i] is { } pageRuns)
                {
                    ExportWriter.Write(spec.Inputs[0].Path, pageRuns, watermark, protection, target);
                }
                else
                {
                    ExportWriter.Write(spec.Inputs[0].Path, from!.Value, to, watermark, protection, target);
                }
            }
            // Atomic: only the final name is ever handed to the broker (8.16).
            File.Move(tmp, final, overwrite: true);
            files.Add(TaskOutput.Of(final));
        }
        return new TaskEvent.Completed(spec.TaskId, files.ToArray(), []);
    }

    private static int? Number(TaskSpec spec, string name)
    {
        return spec.Options.TryGetValue(name, out string? value)
            && int.TryParse(value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int n) ? n : null;
    }

    /// <summary>
    /// The match is case-sensitive, so "True" or "1" count as false.
    /// </summary>
    private static bool Flag(TaskSpec spec, string name)
    {
        return spec.Options.TryGetValue(name, out string? value) && value == "true";
    }
}
