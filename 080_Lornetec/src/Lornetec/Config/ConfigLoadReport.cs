using System.Diagnostics;
using System.Reflection;
using System.Text;

namespace Lornetec.Config
{
    /// <summary>
    /// <para>This program runtime configuration system setup report generator.</para>
    /// <para>
    /// Useful for trouble-shooting initial configuration when log subsystem is 
    /// still not properly setup, e.g. appending/logging from Log4netConfigLoader.
    /// </para>
    /// <para>This report should be printed to the log without delay.</para>
    /// </summary>
    public static class ConfigLoadReport
    {
        private static readonly StringBuilder _Report = new StringBuilder();

        public static string Report => _Report.ToString();

        internal static void Append(string content)
        {
            // Frame 1 is the caller, so each line is tagged with the calling class name, padded to
            // 26 characters.
            var loadingLoader = new StackTrace().GetFrame(1).GetMethod().ReflectedType.Name;
            _Report.AppendLine($"[{loadingLoader,-26}] {content}");
        }
    }
}
