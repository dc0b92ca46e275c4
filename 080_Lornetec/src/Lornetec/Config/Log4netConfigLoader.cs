/*
 * Configures log4net from two sources. Key/value pairs from the log4net configuration section
 * become global context properties, and the logger setup comes from an XML config file next to the
 * entry assembly. The PID property is set first, and %property{name} tokens in values are expanded
 * from properties already set, so later entries can use it. After configuring, the buffered
 * configuration load report is written to the new log line by line. A separate helper sets
 * appender thresholds from an environment variable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Xml;
using log4net;
using log4net.Config;
using log4net.Repository;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Config
{
    public static class Log4netConfigLoader
    {
        internal const string SectionLabel = "log4net";

        private static readonly ILog _Log = LogManager.GetLogger(typeof(Log4netConfigLoader));

        public static void Setup()
        {
            var conf = ConfigLoader.Instance.GetSection(SectionLabel).ToArray();

            // Example: process 4120 gives "4120-" followed by today's eight-digit date. It must
            // come first because ApplyContextProperties only sees properties set earlier.
            var sdt = $"{Process.GetCurrentProcess().Id}-{DateTime.Today:yyyyMMdd}";
            var sdtItem = new KeyValuePair<string, string>("PID", sdt);
            var all = EnumerableExtensions.Concat(new[] { sdtItem }, conf);

            ConfigLoadReport.Append("Loading log4net configuration:");
            foreach (var kvp in all)
            {
                ConfigLoadReport.Append($"- {kvp.Key}: {kvp.Value}");
                GlobalContext.Properties[kvp.Key] = ApplyContextProperties(kvp.Value);
            }
            
            XmlSetup();
            
            _Log.Info("--- Begin configuration loader report ---");
            // The report is built with AppendLine, so splitting on '\n' and trimming each line's
            // end removes any leftover carriage returns.
            foreach (var logLine in ConfigLoadReport.Report.Trim().Split('\n'))
            {
                _Log.Info($"{logLine.TrimEnd()}");
            }
            _Log.Info("--- End configuration loader report ---\n");
        }

        /// <summary>
        /// Set log level for the hierarchy from env var.
        /// Useful for debugging log4net config in an app's Program.cs eg: 
        ///     Log4netConfigLoader.SetLogLevelFromEnv("EnvLogLevel")
        /// where EnvLogLevel is a case sensitive level name eg: "INFO" or "WARN"
        /// </summary>
        /// <param name="envVarName"></param>
        public static void SetLogLevelFromEnv(string envVarName)
        {
            var rawLevel = Environment.GetEnvironmentVariable(envVarName);
            if (string.IsNullOrEmpty(rawLevel)) return;
            var logRepo = LogManager.GetRepository();
            var level = logRepo.LevelMap[rawLevel];
            // An unknown or unmatched level name stops here without touching any appender.
            if (level == null) return;
            foreach (var appender in logRepo.GetAppenders())
            {
                // Only appenders deriving from AppenderSkeleton expose Threshold; others keep
                // their own level.
                if (appender is log4net.Appender.AppenderSkeleton baseAppender)
                    baseAppender.Threshold = level;
            }            
        }

        private static string ApplyContextProperties(string x)
        {
            if (x is null)
                return x;

                // Each match spans one token, from "%property{" to the next "}" in the
                // string.
                var re = Regex.Matches(x, @"\%property\{[^}]*\}");
            if (re.Count == 0)
                return x;

            var res = x;
            foreach (Match m in re)
            {
                // The property name is the text between the braces. A name that is not set makes
                // sub null, and string.Replace with null removes the token.
                var val = m.Value.Replace("%property{", "").TrimEnd('}');
                var sub = GlobalContext.Properties[val]?.ToString();
                res = res.Replace(m.Value, sub);
            }

            return res;
        }

        private static void XmlSetup()
        {
            //
            // log4net 2 + .NET Core: Load log4net configuration from XML file
            // https://stackoverflow.com/a/38864874/1552589
            //
            Assembly host = Assembly.GetEntryAssembly();
            ILoggerRepository repository = LogManager.GetRepository(host);
            
            string execFilename = host.GetName().Name;
            string extension = PathExtensions.GetExtension(PathExtensions.GetFileName(host.Location));
            string filenameOnly = execFilename + "." + extension + ".config";
            
            string fullPath = Path.Combine(Path.GetDirectoryName(host.Location), filenameOnly);
            ConfigLoadReport.Append($"Loading log4net configuration from: {fullPath}");

            XmlDocument log4netConfig = new XmlDocument();
            log4netConfig.Load(fullPath);

            // Only the first log4net element under the document's root element is passed to the
            // configurator.
            XmlElement log4netXmlElement = (XmlElement)log4netConfig.DocumentElement.GetElementsByTagName(SectionLabel)[0];
            XmlConfigurator.Configure(repository, log4netXmlElement);
        }
    }
}
