// Stand-in for the OmniPage CSDK's OmniPageCSDK.Objects.SettingCollection and its event arguments
// (not served): only the members the parts call.

namespace OmniPageCSDK.Objects
{
    public class SettingCollection : IDisposable
    {
        private readonly Dictionary<string, string> m_settings = new Dictionary<string, string>();

        /// <summary>Raised per processed file; setting Continue to false stops the run.</summary>
        public event EventHandler<ProcessEventArgs> ProcessEvent;

        /// <summary>Reads "name = value" lines; blank lines and lines starting with # or ; are skipped.</summary>
        public void Load(string fileName)
        {
            foreach (var line in File.ReadLines(fileName))
            {
                var text = line.Trim();
                var separator = text.IndexOf('=');
                if (text.Length == 0 || text[0] == '#' || text[0] == ';' || separator < 0)
                {
                    continue;
                }

                m_settings[text.Substring(0, separator).Trim()] = text.Substring(separator + 1).Trim();
            }
        }

        /// <summary>
        /// Recognises the input files into one output document. The stand-in carries no OCR
        /// engine, so it refuses.
        /// </summary>
        public void ProcessPages(string outputFile, string[] inputFiles)
        {
            if (!Engine.IsInitialized)
            {
                throw new InvalidOperationException("OmniPage engine is not initialized.");
            }

            throw new NotSupportedException("The OmniPage stand-in carries no OCR engine.");
        }

        public void Dispose()
        {
            ProcessEvent = null;
            m_settings.Clear();
        }
    }

    public class ProcessEventArgs : EventArgs
    {
        public string FileName { get; set; }

        public bool Continue { get; set; } = true;
    }

    public class ProgressEventArgs : EventArgs
    {
        public ProgressMonitor Monitor { get; set; }
    }

    public class ProgressMonitor
    {
        public int Percent { get; set; }
    }
}
