using System.Reflection;
using Lornetec.Sweeper.Engine;
using Lornetec.Sweeper.Engine.Policies;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Sweeper.Types
{
	/// <summary>
	/// Structural (schema-level) metadata for a MetadataKind - description,
	/// which cleaning actions are legal for it, and its default action.
	/// </summary>
	[Serializable]
	[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
	public record MetadataInfo(
		string Description,
		DocumentFamily[] SupportedFamilies,
		CleaningActionKind[] SupportedActions,
		CleaningActionKind DefaultAction,
		string? DefaultReplaceValue = null,
		MetadataCategory Category = MetadataCategory.Other,
		string? Risk = null
	);

	/// <summary>
	/// Loads the canonical metadata schema from the Types assembly's embedded
	/// metadata-info.json.
	/// </summary>
	public static class MetadataInfoRegistry
	{
		/// <summary>
		/// Lazy defers loading until first use and runs LoadRegistry once, thread-safe by default;
		/// a load failure is cached and rethrown on every later access.
		/// </summary>
		private static readonly Lazy<IReadOnlyDictionary<MetadataKind, MetadataInfo>> Registry_ =
			new(LoadRegistry);

		public static IReadOnlyDictionary<MetadataKind, MetadataInfo> Registry => Registry_.Value;

		/// <summary>
		/// Expects a JSON object keyed by MetadataKind names, each value shaped as a MetadataInfo
		/// record with camelCase property names.
		/// </summary>
		private static Dictionary<MetadataKind, MetadataInfo> LoadRegistry()
		{
			var assembly = typeof(MetadataInfoRegistry).Assembly;
			var resourceName = FindEmbeddedResourceName(assembly);
			using var stream = assembly.GetManifestResourceStream(resourceName)
				?? throw new FileNotFoundException($"Embedded resource '{resourceName}' not found in {assembly.GetName().Name}.");
			using var reader = new StreamReader(stream);
			var json = reader.ReadToEnd();

			// Camel-casing here matches the record's own JsonObject attribute, so "defaultAction"
			// binds to DefaultAction.
			var settings = new JsonSerializerSettings
			{
				ContractResolver = new DefaultContractResolver
				{
					NamingStrategy = new CamelCaseNamingStrategy()
				}
			};
			// A JSON literal null yields null, which becomes an exception rather than an empty
			// registry.
			return JsonConvert.DeserializeObject<Dictionary<MetadataKind, MetadataInfo>>(json, settings)
				?? throw new InvalidOperationException("Failed to deserialize metadata-info.json");
		}

		// .NET prefixes embedded resource names with the root namespace, which can differ
		// between builds; match on the file-name suffix instead of a hard-coded name.
		private static string FindEmbeddedResourceName(Assembly assembly)
		{
			foreach (var name in assembly.GetManifestResourceNames())
			{
				// The first match wins, so a second resource ending in the same file name would be
				// ignored.
				if (name.EndsWith("metadata-info.json", StringComparison.Ordinal))
				{
					return name;
				}
			}

			// Listing the available names shows which prefix the build actually produced.
			throw new FileNotFoundException(
				$"metadata-info.json embedded resource not found in {assembly.GetName().Name}. " +
				$"Available resources: {string.Join(", ", assembly.GetManifestResourceNames())}");
		}
	}
}
