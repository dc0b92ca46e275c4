/*
 * Converts document metadata strings into numeric telemetry metrics, keeping only a fixed set of
 * count keys and ignoring all other entries.
 */
namespace Lornetec.ExceptionHandling
{
  using System.Collections.Generic;


  public static class TelemetryHelper
  {
    public static Dictionary<string, double> FileMetadataToTelemetryMetrics(this Dictionary<string, string> metadata)
    {
      Dictionary<string, double> metrics = new Dictionary<string, double>();
      // Null or empty input gives an empty dictionary, never null.
      if (metadata == null || metadata.Count == 0) return metrics;
      foreach (string key in DocumentMetadataDictionaryKeys)
      {
        if (metadata.TryGetValue(key, out string value))
        {
          // The parse result is ignored, so a value such as "12a" is still added, with 0, rather
          // than dropped.
          double.TryParse(value, out double result);
          metrics.Add(key, result);
        }
      }
      return metrics;
    }

    private static readonly string[] DocumentMetadataDictionaryKeys =
        {
            "Number of words",
            "Number of pages",
            "Number of characters",
            "Number of lines",
            "Number of paragraphs",
            "Number of characters (with spaces)",
        };
  }
}
