/*
 * Accepts POSTs to metadata/v1/mailbox-size-limit that report a mailbox's maximum message size. It
 * validates the mailbox key, the size and the optional source, in that order, and rejects bad
 * input with 400 before asking for the session. The entry is filed under the user that
 * SessionKey.Current returns, not under any value in the request. It is then recorded in
 * MailboxSizeLimitStore, and the session's resulting entry count is logged.
 */
namespace Lornetec.HttpListener.Sweeper
{
    using log4net;
    using Microsoft.AspNetCore.Mvc;
    using System.Text.RegularExpressions;

    [ApiController]
    [Route("metadata/v1")]
    public class MailboxSizeLimitController : ControllerBase
    {
        static readonly ILog Log = LogManager.GetLogger(typeof(MailboxSizeLimitController));
        /// <summary>
        /// The \A and \z anchors reject a trailing newline, which $ would accept.
        /// </summary>
        static readonly Regex MailboxKeyRegex = new Regex(@"\A[0-9a-z]{1,16}\z", RegexOptions.Compiled);
        static readonly Regex SourceRegex = new Regex(@"\A[a-z-]{1,32}\z", RegexOptions.Compiled);

        readonly MailboxSizeLimitStore Store;
        readonly ISweeperSessionKey SessionKey;

        public MailboxSizeLimitController(MailboxSizeLimitStore store, ISweeperSessionKey sessionKey)
        {
            Store = store;
            SessionKey = sessionKey;
        }

        public sealed record SizeLimitRequest
        {
            public string Mailbox { get; init; }
            public long? MaxMessageSizeBytes { get; init; }
            public string Source { get; init; }
        }

        [HttpPost("mailbox-size-limit")]
        public IActionResult Post([FromBody] SizeLimitRequest request)
        {
            if (request == null)
                return BadRequest("Request body is required");

            if (request.Mailbox == null || !MailboxKeyRegex.IsMatch(request.Mailbox))
                return BadRequest("mailbox must match ^[0-9a-z]{1,16}$");

            long size;
            // The bounds are 1 MiB (1048576) and 150 MiB (157286400), inclusive. A missing value
            // fails, as do 1048575 and 157286401.
            if (request.MaxMessageSizeBytes is not { } parsedSize || parsedSize < 1048576L || parsedSize > 157286400L)
                return BadRequest($"maxMessageSizeBytes must be in [{1048576L}, {157286400L}]");

            // A null source passes this check and is stored as "unknown" below.
            if (request.Source != null && !SourceRegex.IsMatch(request.Source))
                return BadRequest("source must match ^[a-z-]{1,32}$");
            size = parsedSize;

            string sessionUser = SessionKey.Current();

            // A null user means no session could be found, so 503 is returned and nothing is
            // stored.
            if (sessionUser == null)
                return StatusCode(503, "Could not identify the calling user's Windows session.");

            string source = request.Source ?? "unknown";
            int entries = Store.Set(sessionUser, request.Mailbox, size, source);
            Log.InfoFormat("Mailbox size limit stored bytes={0} source={1} entries={2}", size, source, entries);
            return Ok(new { ok = true });
        }
    }
}
