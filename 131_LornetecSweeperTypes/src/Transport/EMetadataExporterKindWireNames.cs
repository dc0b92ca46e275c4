/*
 * Maps EMetadataExporterKind values to and from their [EnumMember] wire strings through
 * reflection, building the reverse table once from every enum value.
 */
using System.Reflection;
using System.Runtime.Serialization;
using Lornetec.Metadata.WebHost;

namespace Lornetec.Sweeper.Types.Transport
{
	/// <summary>
	/// Wire-name lookup for EMetadataExporterKind, reading the [EnumMember]
	/// values declared on the enum.
	/// </summary>
	public static class EMetadataExporterKindWireNames
	{
		/// <summary>
		/// Building this table throws on first use if any value lacks a wire name or two values
		/// share one.
		/// </summary>
		private static readonly IReadOnlyDictionary<string, EMetadataExporterKind> ByWireName =
			Enum.GetValues<EMetadataExporterKind>()
				.ToDictionary(WireName, k => k, StringComparer.Ordinal);

		public static string WireName(EMetadataExporterKind kind)
		{
			var name = typeof(EMetadataExporterKind)
				.GetField(kind.ToString())?
				.GetCustomAttribute<EnumMemberAttribute>()?
				.Value;

			return name ?? throw new InvalidOperationException($"No wire name for {kind}");
		}

		public static bool TryParse(string? wireName, out EMetadataExporterKind kind)
		{
			kind = default;
			// Null or empty input returns false; the lookup is ordinal, so case must match
			// exactly.
			return !string.IsNullOrEmpty(wireName) && ByWireName.TryGetValue(wireName, out kind);
		}
	}
}
