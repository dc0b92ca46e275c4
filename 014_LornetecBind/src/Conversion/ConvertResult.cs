using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Conversion
{
	/// <summary>
	/// The parts of a produced PDF, with the manifest's JSON form: camel case, nulls left out, indented.
	/// </summary>
	public sealed record ConvertManifest(IReadOnlyList<ConvertPart> Parts)
	{
		/// <summary>
		/// One options instance serves both directions, so FromJson reads the camel-case names
		/// ToJson writes.
		/// </summary>
		private static readonly JsonSerializerOptions Json = new()
		{
			PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
			DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
			WriteIndented = true
		};

		/// <summary>
		/// Throws rather than returning null when the JSON holds no manifest.
		/// </summary>
		public static ConvertManifest FromJson(string json) =>
			JsonSerializer.Deserialize<ConvertManifest>(json, Json)
			?? throw new JsonException("empty manifest");

		/// <summary>
		/// Nulls are left out, so a part with no Failure has no failure property in the JSON.
		/// </summary>
		public string ToJson() => JsonSerializer.Serialize(this, Json);

	}

	/// <summary>One converted part of the pdf and its pages, or (with Failure set) one that failed to convert.</summary>
	public sealed record ConvertPart(string Role, string Name, int FirstPage, int Pages, string? Failure = null)
	{
		/// <summary>
		/// Values used for Role.
		/// </summary>
		public const string Message = "message", Attachment = "attachment", NestedEmail = "nestedEmail",
			EmbeddedObject = "embeddedObject", LinkedAttachment = "linkedAttachment";
	}

	/// <summary>
	/// Every header may be null; RtfBody is optional and defaults to null.
	/// </summary>
	public sealed record Email(string? Subject, string? From, string? To, string? Cc, DateTimeOffset? Sent, string? TextBody, string? HtmlBody, IReadOnlyList<EmailAttachment> Attachments, byte[]? RtfBody = null);

	/// <summary>What a conversion produced and what it had to say about it.
	/// </summary>
	public sealed record ConvertResult(string Pdf, ConvertManifest Manifest, IReadOnlyList<string> Warnings);
}
