/*
 * Converts a raw comparison changes file into the ideal JSON format and exposes it to the embedded
 * viewer under a per-comparison bundle URL. ConvertAndRegisterForViewer is the main path: under a
 * lock per comparison id it reuses a file already registered with the BundleSchemeHandlerFactory,
 * or it converts the raw file and registers the output; either way it then points the viewer
 * config at the URL. Conversion reads the raw JSON, dispatches on ComparisonDataFormat to a
 * format-specific converter and writes ideal-changes-data.json next to the raw file. Conversion
 * failures end as a logged null rather than an exception.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.ComparisonData.Converters;
using Lornetec.ComparisonData.Converters.Docx;
using Lornetec.ComparisonData.Converters.Ideal;
using Lornetec.ComparisonData.Converters.Legacy;
using Lornetec.ComparisonData.Converters.Pptx;
using Lornetec.ComparisonData.Converters.Xlsx;
using ElraVan.WebHost;
using ElraVan.WebHost.ComparisonViewer;
using Lornetec.Utilities.NetStandard;
using Lornetec.WebFrame;
using log4net;

namespace Lornetec.CompareTool.ComparisonDisplay.Services;

public class IdealDataService : IIdealDataService
{
    private static readonly ILog log = LogManager.GetLogger(typeof(IdealDataService));

    private readonly BundleSchemeHandlerFactory _schemeHandlerFactory;
    private readonly Func<string, ComparisonDataFormat, string?> _convert;

    /// <summary>
    /// One lock object per comparison id, so two concurrent calls for the same id cannot both
    /// convert and register; calls for different ids do not block each other.
    /// </summary>
    private readonly ConcurrentDictionary<string, object> _conversionLocks = new();

    /// <summary>Converts with the service's own <see cref="ConvertIdealFormat"/>.</summary>
    public IdealDataService(BundleSchemeHandlerFactory schemeHandlerFactory)
        : this(schemeHandlerFactory, ConvertIdealFormat)
    {
    }

    /// <summary>
    /// Lets another converter replace ConvertIdealFormat; only ConvertAndRegisterForViewer calls
    /// through _convert.
    /// </summary>
    internal IdealDataService(BundleSchemeHandlerFactory schemeHandlerFactory,
                              Func<string, ComparisonDataFormat, string?> convert)
    {
        _schemeHandlerFactory = schemeHandlerFactory;
        _convert = convert;
    }

    public Task<string?> TryConvertToIdealFormatAsync(string rawDataFilePath, ComparisonDataFormat dataFormat,
                                                      CancellationToken cancellationToken = default)
    {
        // Runs the conversion synchronously on the calling thread and returns an already completed
        // task; the cancellation token is not passed on.
        return Task.FromResult(ConvertIdealFormat(rawDataFilePath, dataFormat));
    }

    /// <summary>
    /// Returns the file registered for the comparison's URL only if it still exists on disk, so a
    /// registration whose file was deleted counts as absent and leads to a fresh conversion.
    /// </summary>
    public string? TryGetViewerIdealDataPath(string comparisonId)
    {
        var idealDataUrl = GetIdealDataUrl(comparisonId);
        var path = _schemeHandlerFactory.TryGetRegisteredFilePath(idealDataUrl);
        return string.IsNullOrEmpty(path) || !File.Exists(path) ? null : path;
    }

    private static string GetIdealDataUrl(string comparisonId) =>
            BundleResources.GetAddress($"{comparisonId}/ideal-changes-data.json");

    public string? ConvertAndRegisterForViewer(string rawDataFilePath, ComparisonDataFormat dataFormat,
                                               string comparisonId, ComparisonViewerConfig viewerConfig)
    {
        var conversionLock = _conversionLocks.GetOrAdd(comparisonId, _ => new object());
        lock (conversionLock)
        {
            var idealDataUrl = GetIdealDataUrl(comparisonId);
            // A registered file that still exists is reused without converting again; LinkData is
            // set on both the reuse path and the conversion path.
            if (TryGetViewerIdealDataPath(comparisonId) != null)
            {
                log.Debug($"Reusing ideal data already registered for viewer at: {idealDataUrl}");
            }
            else
            {
                var idealDataFilePath = _convert(rawDataFilePath, dataFormat);
                if (idealDataFilePath is null)
                {
                    // When conversion fails, nothing is registered and viewerConfig.LinkData keeps
                    // its previous value.
                    return null;
                }

                _schemeHandlerFactory.RegisterUrl(idealDataUrl, idealDataFilePath);
                log.Info($"Registered ideal {dataFormat} data for viewer at: {idealDataUrl}");
            }

            viewerConfig.LinkData = idealDataUrl;
            // The key-value-pair overload removes the entry only if it still maps to this same
            // lock object.
            _conversionLocks.TryRemove(new KeyValuePair<string, object>(comparisonId, conversionLock));
            return idealDataUrl;
        }
    }

    private static string? ConvertIdealFormat(string rawDataFilePath, ComparisonDataFormat dataFormat)
    {
        try
        {
            if (string.IsNullOrEmpty(rawDataFilePath) || !File.Exists(rawDataFilePath))
            {
                log.Warn($"Raw changes file not found for ideal conversion: {rawDataFilePath}");
                return null;
            }

            var rawJson = File.ReadAllText(rawDataFilePath);
            log.Info($"Converting {dataFormat} changes data to ideal format ({rawJson.Length} chars)");
            var idealJson = ConvertToIdealJson(rawJson, dataFormat);
            if (string.IsNullOrEmpty(idealJson))
            {
                log.Error($"Ideal conversion produced no output for {dataFormat}");
                return null;
            }

            // Output always goes to ideal-changes-data.json in the raw file's folder, overwriting
            // any earlier result in that folder.
            var idealDataFilePath = Path.Combine(Path.GetDirectoryName(rawDataFilePath) ?? string.Empty,
                                                 "ideal-changes-data.json");
            File.WriteAllText(idealDataFilePath, idealJson, IoTools.Utf8NoBomLenient);
            log.Info("Wrote ideal-format changes data to: " + idealDataFilePath);
            return idealDataFilePath;
        }
        catch (Exception ex)
        {
            // Any exception from reading, parsing, converting or writing is logged and reported as
            // null. This includes the ArgumentOutOfRangeException for an unknown format.
            log.Error($"Error converting {dataFormat} changes data to ideal format", ex);
            return null;
        }
    }

    /// <summary>
    /// Docx, Pptx and Legacy each get a fresh session per call; Xlsx uses its own serializer and
    /// takes no session.
    /// </summary>
    private static string ConvertToIdealJson(string rawJson, ComparisonDataFormat dataFormat) =>
            dataFormat switch
            {
                    ComparisonDataFormat.Docx => ComparisonDataJson.Serialize(DocxDataConverter.Convert(
                        RawInputJson.Deserialize<RawDocxData>(rawJson), new OperationIdSession())),
                    ComparisonDataFormat.Pptx => ComparisonDataJson.Serialize(PptxDataConverter.Convert(
                        RawInputJson.Deserialize<RawPptxData>(rawJson), new OperationIdSession())),
                    ComparisonDataFormat.Xlsx =>
                            XlsxDataConverter.Serialize(
                                XlsxDataConverter.Convert(RawInputJson.Deserialize<RawXlsxData>(rawJson))),
                    ComparisonDataFormat.Legacy => ComparisonDataJson.Serialize(LegacyDataConverter.Convert(
                        DeserializeLegacy(rawJson), new LegacyConverterSession())),
                    _ => throw new ArgumentOutOfRangeException(nameof(dataFormat), dataFormat,
                                                               "Unknown comparison data format")
            };

    private static RawLegacyData DeserializeLegacy(string rawJson)
    {
        using var doc = JsonDocument.Parse(rawJson);
        // Legacy input may be a bare JSON array of changes, which is wrapped into RawLegacyData,
        // or an object, which is deserialized directly. A null result for the array becomes an
        // empty list.
        if (doc.RootElement.ValueKind == JsonValueKind.Array)
        {
            var changes = RawInputJson.Deserialize<List<LegacyChange>>(rawJson) ?? new List<LegacyChange>();
            return new RawLegacyData { Changes = changes };
        }

        return RawInputJson.Deserialize<RawLegacyData>(rawJson);
    }
}
