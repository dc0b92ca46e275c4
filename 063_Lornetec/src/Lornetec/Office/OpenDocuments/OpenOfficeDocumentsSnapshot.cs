/*
 * Holds a set of open Office documents, the hosts that were enumerated to find them, and the UTC
 * time of capture. Enumerated lets callers tell "this host was checked and had no documents" apart
 * from "this host was never checked".
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Office.OpenDocuments
{
    public sealed class OpenOfficeDocumentsSnapshot
    {
        /// <summary>
        /// Shared empty instance; DateTime.MinValue and the empty host list mark that no
        /// enumeration took place.
        /// </summary>
        public static readonly OpenOfficeDocumentsSnapshot Unavailable = new OpenOfficeDocumentsSnapshot(
            Array.Empty<OpenOfficeDocument>(), Array.Empty<OfficeHost>(), DateTime.MinValue
        );

        private readonly IReadOnlyList<OpenOfficeDocument> _Documents;
        private readonly IReadOnlyCollection<OfficeHost> _HostsEnumerated;
        private readonly DateTime _TakenAtUtc;

        /// <summary>
        /// The collections are stored by reference, so later changes a caller makes to them show
        /// through the snapshot.
        /// </summary>
        public OpenOfficeDocumentsSnapshot(IReadOnlyList<OpenOfficeDocument> documents, IReadOnlyCollection<OfficeHost> hostsEnumerated, DateTime takenAtUtc)
        {
            _Documents = documents;
            _HostsEnumerated = hostsEnumerated;
            _TakenAtUtc = takenAtUtc;
        }

        public IReadOnlyList<OpenOfficeDocument> Documents => _Documents;
        public IReadOnlyCollection<OfficeHost> HostsEnumerated => _HostsEnumerated;
        public DateTime TakenAtUtc => _TakenAtUtc;

        /// <summary>
        /// A linear Contains over the host collection; on Unavailable it returns false for every
        /// host.
        /// </summary>
        public bool Enumerated(OfficeHost host) => HostsEnumerated.Contains(host);
    }
}
