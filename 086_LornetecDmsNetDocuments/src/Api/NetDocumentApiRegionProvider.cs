/*
 * Maps NetDocuments regions to their application and API URLs, and converts between region codes
 * and location names. The table is built once in a static field, and Regions exposes that same
 * dictionary instance. GetRegionFromAppUrl searches only the application URLs. ToLocation and
 * FromNetDocumentApiRegionCode are inverse switches over the five codes.
 */
using Lornetec.Dms.NetDocuments.Models;
using Lornetec.Utilities.NetStandard.Text;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Dms.NetDocuments.Api
{
    public static class NetDocumentApiRegionProvider
    {
        private static readonly Dictionary<NetDocumentApiRegionCode, NetDocumentApiRegion> _regions =
            new Dictionary<NetDocumentApiRegionCode, NetDocumentApiRegion> {
                { NetDocumentApiRegionCode.Us, new NetDocumentApiRegion(NetDocumentApiRegionCode.Us, "https://vault.netvoyage.com", "https://api.vault.netvoyage.com") },
                { NetDocumentApiRegionCode.Eu, new NetDocumentApiRegion(NetDocumentApiRegionCode.Eu, "https://eu.netdocuments.com", "https://api.eu.netdocuments.com") },
                { NetDocumentApiRegionCode.Au, new NetDocumentApiRegion(NetDocumentApiRegionCode.Au, "https://au.netdocuments.com", "https://api.au.netdocuments.com") },
                { NetDocumentApiRegionCode.De, new NetDocumentApiRegion(NetDocumentApiRegionCode.De, "https://de.netdocuments.com", "https://api.de.netdocuments.com") },
                { NetDocumentApiRegionCode.Can, new NetDocumentApiRegion(NetDocumentApiRegionCode.Can, "https://can.netdocuments.com", "https://api.can.netdocuments.com") }
            };

        public static Dictionary<NetDocumentApiRegionCode, NetDocumentApiRegion> Regions =>
            _regions;

        /// <summary>
        /// Returns the first region whose stored application URL contains the given text, so a bare
        /// host like au.netdocuments.com matches Au. API URLs are not searched. Text longer than
        /// the stored URL, such as one with a trailing slash or a path, matches nothing and throws
        /// NotSupportedException.
        /// </summary>
        public static NetDocumentApiRegionCode GetRegionFromAppUrl(string appUrl)
        {
            var region = Regions.Where(pair => pair.Value.ApplicationUrl
                .Contains(appUrl)).ToArray();
            if (!region.Any())
                throw new NotSupportedException("Detected region " + appUrl + " is not supported, please contact support.");
            return region.Select(pair => pair.Key).First();
        }

        public static string ToLocation(this NetDocumentApiRegionCode code)
        {
            switch (code)
            {
                case NetDocumentApiRegionCode.Us:
                    return "United States";
                case NetDocumentApiRegionCode.Eu:
                    // Eu is labelled "United Kingdom", and the reverse switch below maps that
                    // label back to Eu.
                    return "United Kingdom";
                case NetDocumentApiRegionCode.Au:
                    return "Australia";
                case NetDocumentApiRegionCode.De:
                    return "Germany";
                case NetDocumentApiRegionCode.Can:
                    return "Canada";
                default:
                    throw new ArgumentOutOfRangeException(nameof(code), code, null);
            }
        }
        /// <summary>
        /// Matching is exact and case-sensitive, and any other string, including null, throws
        /// ArgumentOutOfRangeException. As a round trip, Can gives "Canada", which gives Can again.
        /// </summary>
        public static NetDocumentApiRegionCode FromNetDocumentApiRegionCode(this string location)
        {
            switch (location)
            {
                case "United States":
                    return NetDocumentApiRegionCode.Us;
                case "United Kingdom":
                    return NetDocumentApiRegionCode.Eu;
                case "Australia":
                    return NetDocumentApiRegionCode.Au;
                case "Germany":
                    return NetDocumentApiRegionCode.De;
                case "Canada":
                    return NetDocumentApiRegionCode.Can;
                default:
                    throw new ArgumentOutOfRangeException(nameof(location), location, null);
            }
        }
    }
}
