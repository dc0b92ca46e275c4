using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Sweeper.Types.Transport;
using log4net;
using Microsoft.AspNetCore.Mvc;

namespace Lornetec.HttpListener.Sweeper
{
    /// <summary>
    /// Receives log batches from the add-in and writes them to the server's
    /// log via log4net, so client and server logs end up in one place.
    /// </summary>
    [ApiController]
    [Route("metadata/v1/log")]
    public class AddInLogController : ControllerBase
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(AddInLogController));

        [HttpPost]
        public IActionResult Post([FromBody] AddInLogBatch? batch)
        {
            // A missing body and a body without Entries are both rejected; an empty Entries list
            // is accepted and logs nothing.
            if (batch?.Entries == null)
                return BadRequest("Log batch must contain Entries array");

            // Taken before truncation, so EntriesReceived reports the count the client sent, not
            // the count written.
            int count = batch.Entries.Count;
            // Cap batch size to prevent abuse
            if (count > 100)
            {
                Log.Warn($"[AddinLog] Truncating batch from {count} to {100} entries");
                // Keeps the first 100 entries and drops the rest without logging them.
                batch.Entries = batch.Entries.GetRange(0, 100);
            }

            string machine = NormalizeField(batch.Source, "addin");
            string session = NormalizeField(batch.SessionId, "no-session");

            foreach (AddInLogEntry entry in batch.Entries)
            {
                if (entry == null) continue;
                // Any exception from formatting or the logger is swallowed, so one entry cannot
                // stop the rest or change the response.
                try
                {
                    WriteEntry(entry, machine, session);
                }
                catch
                {
                    // Never let a single bad entry break the batch response
                }
            }

            return Ok(new AddInLogResponse { Status = "success", EntriesReceived = count });
        }

        /// <summary>
        /// Writes one addin log entry at the matching log4net level, attributed
        /// to machine and session.
        /// </summary>
        private static void WriteEntry(AddInLogEntry entry, string machine, string session)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder(256);

            // Prefix: [AddinLog] [machine/session] [ctx]
            sb.Append("[AddinLog] [").Append(machine).Append('/').Append(session).Append("] ");
            if (!string.IsNullOrEmpty(entry.Context))
                sb.Append('[').Append(Truncate(entry.Context!, 64)).Append("] ");

            string message = Truncate(entry.Message ?? "", 1024);
            sb.Append(message);

            // Append key context data as key=value pairs, up to 16 entries.
            Dictionary<string, string>? data = entry.Data;
            if (data != null && data.Count > 0)
            {
                sb.Append(' ').Append('|').Append(' ');
                int i = 0;
                foreach (KeyValuePair<string, string> pair in entry.Data!)
                {
                    // The 17th pair appends an ellipsis and stops, so at most 16 pairs appear; i
                    // counts pairs seen, not pairs written.
                    if (i++ >= 16) { sb.Append('…'); break; }
                    if (i > 1) sb.Append(' ');
                    sb.Append(Truncate(pair.Key ?? "", 64)).Append('=');
                    sb.Append(Truncate(pair.Value ?? "", 256));
                }
            }

            if (!string.IsNullOrEmpty(entry.Timestamp))
                sb.Append(' ').Append('@').Append(entry.Timestamp);

            string logLine = sb.ToString();

            // A null level logs at Info, as does any unknown level; matching ignores case.
            switch ((entry.Level ?? "info").ToLowerInvariant())
            {
                case "debug":   Log.Debug(logLine);   break;
                case "warn":
                case "warning": Log.Warn(logLine);    break;
                case "error":
                case "exception": Log.Error(logLine); break;
                default:        Log.Info(logLine);    break;
            }
        }

        private static string NormalizeField(string? value, string fallback)
        {
            if (string.IsNullOrWhiteSpace(value)) return fallback;
            // Trimmed before truncation, so the 64-character limit counts only visible content.
            return Truncate(value!.Trim(), 64);
        }

        /// <summary>
        /// Cuts by UTF-16 length, so a surrogate pair at the boundary can be split.
        /// </summary>
        private static string Truncate(string s, int max) =>
            string.IsNullOrEmpty(s) ? string.Empty : s.Length > max ? s.Substring(0, max) : s;
    }
}
