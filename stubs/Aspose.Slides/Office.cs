// Stand-in for Aspose.Slides (package not served): hands formats other than pptx to LibreOffice
// headless (soffice --convert-to; Debian package libreoffice-impress-nogui).
using System.Diagnostics;

namespace Aspose.Slides
{
    internal static class Office
    {
        /// <summary>
        /// Aspose.Slides converts between formats itself, but this stub writes the input to a
        /// temporary folder and runs soffice on it, so any conversion fails with PptxException
        /// where LibreOffice is not installed or cannot produce the output.
        /// </summary>
        public static MemoryStream ConvertStream(Stream input, string fromExtension, string toExtension)
        {
            var dir = Directory.CreateTempSubdirectory("slides-standin-");
            try
            {
                var source = Path.Combine(dir.FullName, "input." + fromExtension);
                using (var file = File.Create(source))
                {
                    input.CopyTo(file);
                }

                var filter = toExtension == "pdf" ? "pdf:impress_pdf_Export" : toExtension;
                var profile = new Uri(Path.Combine(dir.FullName, "profile")).AbsoluteUri;
                var info = new ProcessStartInfo("soffice")
                {
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false
                };
                foreach (var arg in new[] { "-env:UserInstallation=" + profile, "--headless", "--convert-to", filter, "--outdir", dir.FullName, source })
                {
                    info.ArgumentList.Add(arg);
                }

                using var process = Process.Start(info)
                    ?? throw new PptxException("LibreOffice (soffice) could not be started.");
                process.StandardOutput.ReadToEnd();
                var error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                var output = Path.Combine(dir.FullName, "input." + toExtension);
                if (process.ExitCode != 0 || !File.Exists(output))
                {
                    throw new PptxException($"LibreOffice could not convert {fromExtension} to {toExtension}: {error}");
                }

                return new MemoryStream(File.ReadAllBytes(output));
            }
            catch (System.ComponentModel.Win32Exception e)
            {
                throw new PptxException("LibreOffice (soffice) is not installed: " + e.Message);
            }
            finally
            {
                try { dir.Delete(true); } catch (IOException) { }
            }
        }
    }
}
