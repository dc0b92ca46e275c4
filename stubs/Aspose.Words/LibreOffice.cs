// Stand-in for Aspose.Words (package not served): conversions handed to LibreOffice headless
// (Debian package libreoffice-writer-nogui, or libreoffice-core + libreoffice-writer).
using System.Diagnostics;

namespace Aspose.Words
{
    internal static class LibreOffice
    {
        private static readonly string[] Candidates =
        {
            "/usr/bin/soffice",
            "/usr/lib/libreoffice/program/soffice",
            "/opt/libreoffice/program/soffice",
            @"C:\Program Files\LibreOffice\program\soffice.exe",
        };

        /// <summary>
        /// Aspose.Words converts formats in process. This stub instead runs an installed
        /// LibreOffice, looks for it only at these fixed paths, and throws NotSupportedException
        /// when none of them exists.
        /// </summary>
        private static string Executable() =>
            Candidates.FirstOrDefault(File.Exists)
            ?? throw new NotSupportedException("The Aspose.Words stand-in needs LibreOffice (soffice) for this format, and it is not installed.");

        /// <summary>Converts the bytes (a file of the given extension) with soffice --convert-to and returns the result.</summary>
        internal static byte[] Convert(byte[] input, string inputExtension, string convertTo, string? inFilter = null)
        {
            string dir = Path.Combine(Path.GetTempPath(), "aspose-words-standin-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string source = Path.Combine(dir, "document" + inputExtension);
                File.WriteAllBytes(source, input);
                string outDir = Path.Combine(dir, "out");

                var start = new ProcessStartInfo(Executable())
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                };
                // A private profile per run lets several conversions run at once.
                start.ArgumentList.Add("-env:UserInstallation=" + new Uri(Path.Combine(dir, "profile")).AbsoluteUri);
                start.ArgumentList.Add("--headless");
                start.ArgumentList.Add("--norestore");
                start.ArgumentList.Add("--nolockcheck");
                if (inFilter != null) start.ArgumentList.Add("--infilter=" + inFilter);
                start.ArgumentList.Add("--convert-to");
                start.ArgumentList.Add(convertTo);
                start.ArgumentList.Add("--outdir");
                start.ArgumentList.Add(outDir);
                start.ArgumentList.Add(source);

                using var process = Process.Start(start)!;
                var stdout = process.StandardOutput.ReadToEndAsync();
                string stderr = process.StandardError.ReadToEnd();
                if (!process.WaitForExit(300_000))
                {
                    process.Kill(true);
                    throw new TimeoutException("LibreOffice did not finish the conversion in time.");
                }

                string? result = Directory.Exists(outDir) ? Directory.GetFiles(outDir).FirstOrDefault() : null;
                if (result == null)
                    throw new InvalidOperationException($"LibreOffice could not convert the document ({convertTo}): {stdout.Result} {stderr}".Trim());
                return File.ReadAllBytes(result);
            }
            finally
            {
                try
                {
                    Directory.Delete(dir, true);
                }
                catch (IOException)
                {
                }
            }
        }
    }
}
