/*
 * Lets the desktop app register files it has exported and lets clients list the registrations.
 * Announce validates the request as a whole, then filters the files one by one and builds trust
 * entries that share the exportId and an optional TTL capped at one hour. It passes all valid
 * entries to the shared DesktopExportTrustStore instance in a single call. Pending reads the
 * pending entries back from that same instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using log4net;
using Microsoft.AspNetCore.Mvc;

namespace Lornetec.HttpListener.Sweeper
{
    /// <summary>
    /// Governs downloads from desktop export directories. The desktop app
    /// POSTs the names + hashes of files it just wrote so those files can be
    /// trusted for download by name.
    /// </summary>
    [ApiController]
    [Route("metadata/v1/desktop-export")]
    public class DesktopExportController : ControllerBase
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod()!.DeclaringType);
        /// <summary>
        /// The \A and \z anchors require the whole string to be exactly 64 hex digits in either
        /// case. Unlike $, \z also rejects a trailing newline.
        /// </summary>
        private static readonly Regex Sha256 = new Regex(@"\A[0-9a-fA-F]{64}\z", RegexOptions.Compiled);

        public sealed class AnnounceRequest
        {
            public string ExportId { get; set; } = string.Empty;
            public List<AnnounceFile> Files { get; set; } = new List<AnnounceFile>();
            /// <summary>
            /// A missing, zero or negative value means the entries are created with no TTL.
            /// </summary>
            public int? TtlSeconds { get; set; }
        }

        public sealed class AnnounceFile
        {
            public string Name { get; set; } = string.Empty;
            public string Sha256 { get; set; } = string.Empty;
            public string? ProfileId { get; set; }
        }

        [HttpPost("announce")]
        public IActionResult Announce([FromBody] AnnounceRequest? request)
        {
            if (request == null)
                return BadRequest("Request body is required");
            if (string.IsNullOrWhiteSpace(request.ExportId))
                return BadRequest("exportId is required");
            if (request.Files == null || request.Files.Count == 0)
                return BadRequest("files is required");
            // The 1000-file limit is checked before any file is examined. A request with 1001
            // files is rejected outright, not truncated.
            if (request.Files.Count > 1000)
                return BadRequest($"files exceeds maximum of {1000}");

            TimeSpan? ttl = ResolveTtl(request.TtlSeconds);

            var entries = new List<DesktopExportTrustEntry>(request.Files.Count);
            int skipped = 0;
            foreach (AnnounceFile file in request.Files)
            {
                // A malformed file is counted and skipped instead of failing the request. For
                // example, with three files where one has a bad hash, two are accepted and skipped
                // is 1.
                if (string.IsNullOrWhiteSpace(file.Name) || file.Name.Length > 4096)
                {
                    skipped++;
                    continue;
                }
                if (string.IsNullOrWhiteSpace(file.Sha256) || !Sha256.IsMatch(file.Sha256))
                {
                    skipped++;
                    continue;
                }
                // An empty ProfileId is stored as null. Every entry in the request shares the same
                // ExportId and TTL.
                entries.Add(DesktopExportTrustStore.CreateEntry(
                    file.Name, file.Sha256,
                    string.IsNullOrEmpty(file.ProfileId) ? null : file.ProfileId,
                    request.ExportId, ttl));
            }

            // The request is rejected only when every file was skipped.
            if (entries.Count == 0)
                return BadRequest($"no valid file entries (skipped {skipped} malformed)");

            DesktopExportTrustStore.Instance.Announce(entries);
            if (skipped > 0)
                Log.Warn($"Desktop export announce skipped {skipped} malformed entries (exportId={request.ExportId})");
            Log.Info($"Desktop export announced: {entries.Count} file(s), exportId={request.ExportId}");

            return Ok(new { accepted = entries.Count, skipped = skipped, exportId = request.ExportId });
        }

        private static TimeSpan? ResolveTtl(int? ttlSeconds)
        {
            if (!ttlSeconds.HasValue || ttlSeconds.Value <= 0)
                return null;
            // The TTL is clamped to 3600 seconds, so 7200 becomes one hour and 90 stays 90
            // seconds.
            return TimeSpan.FromSeconds(Math.Min(ttlSeconds.Value, 3600));
        }

        [HttpGet("pending")]
        public IActionResult Pending()
        {
            // Each pending entry is projected to lower-case keys, and the array is wrapped under
            // files.
            var pending = DesktopExportTrustStore.Instance.GetPending()
                .Select(e => new
                {
                    name = e.Name,
                    sha256 = e.Sha256,
                    profileId = e.ProfileId,
                    exportId = e.ExportId,
                })
                .ToArray();
            return Ok(new { files = pending });
        }
    }
}
