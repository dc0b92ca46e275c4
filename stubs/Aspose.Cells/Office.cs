// Stand-in for Aspose.Cells (package not served): hands formats other than xlsx to LibreOffice
// headless (soffice --convert-to; Debian package libreoffice-calc-nogui).
using System.Diagnostics;

namespace Aspose.Cells
{
    internal static class Office
    {
        public static string Extension(LoadFormat format) => format switch
        {
            LoadFormat.Excel97To2003 => "xls",
            LoadFormat.Csv => "csv",
            LoadFormat.SpreadsheetML => "xml",
            LoadFormat.Html => "html",
            LoadFormat.MHtml => "mht",
            LoadFormat.Ods => "ods",
            LoadFormat.Xlsb => "xlsb",
            LoadFormat.Xlsm => "xlsm",
            _ => "xlsx"
        };

        public static string Extension(SaveFormat format) => format switch
        {
            SaveFormat.Pdf => "pdf",
            SaveFormat.Xls => "xls",
            SaveFormat.Csv => "csv",
            SaveFormat.Html => "html",
            SaveFormat.Ods => "ods",
            SaveFormat.SpreadsheetML => "xml",
            _ => "xlsx"
        };

        public static SaveFormat FormatFromExtension(string fileName) =>
            Path.GetExtension(fileName).ToLowerInvariant() switch
            {
                ".pdf" => SaveFormat.Pdf,
                ".xls" => SaveFormat.Xls,
                ".csv" => SaveFormat.Csv,
                ".html" or ".htm" => SaveFormat.Html,
                ".ods" => SaveFormat.Ods,
                ".xlsm" => SaveFormat.Xlsm,
                _ => SaveFormat.Xlsx
            };

        /// <summary>
        /// Aspose.Cells converts formats within the library itself. This stub needs soffice on the
        /// path for each conversion, and it raises a CellsException of type IO when the process
        /// cannot be started.
        /// </summary>
        public static MemoryStream ConvertStream(Stream input, string fromExtension, string toExtension)
        {
            var dir = Directory.CreateTempSubdirectory("cells-standin-");
            try
            {
                var source = Path.Combine(dir.FullName, "input." + fromExtension);
                using (var file = File.Create(source))
                {
                    input.CopyTo(file);
                }

                var filter = toExtension == "pdf" ? "pdf:calc_pdf_Export" : toExtension;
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
                    ?? throw new CellsException(ExceptionType.IO, "LibreOffice (soffice) could not be started.");
                process.StandardOutput.ReadToEnd();
                var error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                var output = Path.Combine(dir.FullName, "input." + toExtension);
                if (process.ExitCode != 0 || !File.Exists(output))
                {
                    throw new CellsException(ExceptionType.FileFormat, $"LibreOffice could not convert {fromExtension} to {toExtension}: {error}");
                }

                return new MemoryStream(File.ReadAllBytes(output));
            }
            catch (System.ComponentModel.Win32Exception e)
            {
                throw new CellsException(ExceptionType.IO, "LibreOffice (soffice) is not installed: " + e.Message);
            }
            finally
            {
                try { dir.Delete(true); } catch (IOException) { }
            }
        }
    }
}
