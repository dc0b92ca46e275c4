/*
 * Defines the JSON message shapes for batched add-in logging: an AddInLogBatch carries
 * AddInLogEntry items plus a source and session id, and AddInLogResponse reports a status and
 * count.
 */
using Lornetec.Metadata.WebHost;
using Newtonsoft.Json;

namespace Lornetec.Sweeper.Types.Transport
{
	public class AddInLogEntry
	{
		/// <summary>
		/// Level defaults to "info" and Message to empty, so entries that omit those JSON keys
		/// still deserialize with usable values.
		/// </summary>
		[JsonProperty("level")]
		public string Level { get; set; } = "info";

		[JsonProperty("message")]
		public string Message { get; set; } = "";

		[JsonProperty("context")]
		public string? Context { get; set; }

		[JsonProperty("timestamp")]
		public string? Timestamp { get; set; }

		[JsonProperty("data")]
		public Dictionary<string, string>? Data { get; set; }
	}

	public class AddInLogBatch
	{
		[JsonProperty("entries")]
		public List<AddInLogEntry> Entries { get; set; } = new();

		[JsonProperty("source")]
		public string Source { get; set; } = "";

		[JsonProperty("sessionId")]
		public string SessionId { get; set; } = "";
	}

	public class AddInLogResponse
	{
		[JsonProperty("status")]
		public string Status { get; set; } = "success";

		[JsonProperty("entriesReceived")]
		public int EntriesReceived { get; set; }
	}
}
