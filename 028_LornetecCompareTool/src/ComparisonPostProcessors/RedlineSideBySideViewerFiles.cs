/*
 * Publishes the files of a side-by-side redline comparison to the web host so the viewer can load
 * them by address. Register checks that all four response files exist before registering any. It
 * then maps each file to a fixed virtual name under the temp location id.
 * RegisterThreePaneDocument maps a single document to an address derived from its resource type
 * and comparison id.
 */
using System.IO;
using Lornetec.CompareTool.CompareSelector;
using Lornetec.CompareRunner.Messages;
using ElraVan.WebHost;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.WebFrame;

namespace Lornetec.CompareTool.ComparisonPostProcessors;

public class RedlineSideBySideViewerFiles
{
    private readonly BundleSchemeHandlerFactory m_webHost;

    public RedlineSideBySideViewerFiles(BundleSchemeHandlerFactory schemeHandlerFactory)
    {
        m_webHost = schemeHandlerFactory;
    }

    public RedlineSideBySideViewerLinks Register(RedlineSideBySideResponse response, string tempLocationId)
    {
        // A missing file throws FileNotFoundException before any address is registered, so a
        // failure leaves no partial set of links.
        foreach (var filePath in new[]
        {
            response.LeftPdfPath,
            response.RightPdfPath,
            response.ComparisonDataPath,
            response.ScrollMapPath,
        })
        {
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException($"Could not find expected file: {filePath}");
            }
        }

        // Argument order must match the record: original, modified, scroll map, then data. For an
        // id of abc, the scroll map address is built from abc/scrollmap.json.
        return new RedlineSideBySideViewerLinks(
            RegisterTempFile(tempLocationId, "left.pdf", response.LeftPdfPath),
            RegisterTempFile(tempLocationId, "right.pdf", response.RightPdfPath),
            RegisterTempFile(tempLocationId, "scrollmap.json", response.ScrollMapPath),
            RegisterTempFile(tempLocationId, "redline-sbs-data.json", response.ComparisonDataPath)
        );
    }

    public string RegisterThreePaneDocument(DocxComparisonResultResourceType document, string comparisonId, FilePath path)
    {
        var address = BundleResources.GetAddress(DocxComparisonPostProcessorHelper.GetUrlToPath(document, comparisonId));
        m_webHost.RegisterUrl(address, path);
        return address;
    }

    private string RegisterTempFile(string tempLocationId, string virtualFileName, FilePath path)
    {
        var address = BundleResources.GetAddress($"{tempLocationId}/{virtualFileName}");
        m_webHost.RegisterUrl(address, path);
        return address;
    }
}
