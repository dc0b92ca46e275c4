/*
 * Collects the timeouts, process limit, Word interop instance policy and DOCX-to-PDF engine that a
 * runner uses. The two constructors fill the same properties, one from appSettings keys given in
 * milliseconds and the other from values passed in directly.
 */
using System;
using System.Configuration;
using Lornetec.Docx.Common;
using Lornetec.Office.Word;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.CompareRunner.PDFCompare;

public class RunnerConfig
{
    /// <summary>
    /// Takes the policy and engine from the caller and reads every other value from appSettings,
    /// with FilesLoadTimeout coming from the shared default.
    /// </summary>
    public RunnerConfig(WordInteropInstancePolicy wordInteropInstancePolicy, DocxToPdfConversionEngine docxToPdfToPdfEngine)
    {
        WordInteropInstancePolicy = wordInteropInstancePolicy;
        DocxToPdfConversionEngine = docxToPdfToPdfEngine;
        ComparisonLaunchTimeout = TimeSpan.FromMilliseconds(ConfigurationManager.AppSettings["ComparisonLaunchTimeoutMs"]!.ToInt());
        ComparisonTimeout = TimeSpan.FromMilliseconds(ConfigurationManager.AppSettings["ComparisonTimeoutMs"]!.ToInt());
        RunnerProcessMax = ConfigurationManager.AppSettings["RunnerProcessMax"]!.ToInt();
        FilesLoadTimeout = DefaultFilesLoadTimeout;
    }

    public RunnerConfig(TimeSpan launchTimeout, TimeSpan comparisonTimeout, TimeSpan loadTimeout, int runnerProcessMax, WordInteropInstancePolicy wordInteropInstancePolicy)
    {
        ComparisonLaunchTimeout = launchTimeout;
        ComparisonTimeout = comparisonTimeout;
        FilesLoadTimeout = loadTimeout;
        RunnerProcessMax = runnerProcessMax;
        WordInteropInstancePolicy = wordInteropInstancePolicy;
        // This constructor offers no engine choice, so the Office engine is fixed here.
        DocxToPdfConversionEngine = DocxToPdfConversionEngine.Office;
    }

    public TimeSpan ComparisonLaunchTimeout { get; init; }
    public TimeSpan ComparisonTimeout { get; }
    public TimeSpan FilesLoadTimeout { get; init; }
    public int RunnerProcessMax { get; init; }
    public WordInteropInstancePolicy WordInteropInstancePolicy { get; }
    public DocxToPdfConversionEngine DocxToPdfConversionEngine { get; init; }

    /// <summary>
    /// Reads the appSettings value again on each access, so the config is consulted each time
    /// rather than once.
    /// </summary>
    public static TimeSpan DefaultFilesLoadTimeout => TimeSpan.FromMilliseconds(ConfigurationManager.AppSettings["FilesLoadTimeoutMs"]!.ToInt());
}
