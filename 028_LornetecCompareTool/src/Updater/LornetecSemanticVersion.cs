using NuGet.Versioning;

namespace Lornetec.CompareTool.Updater
{
	/// <summary>
	/// Pairs a NuGet semantic version with a separate special-version string; both are stored
	/// exactly as passed, with no parsing or validation.
	/// </summary>
	public class LornetecSemanticVersion
	{
		private readonly SemanticVersion _version;
		/// <summary>
		/// Held apart from the SemanticVersion and not merged into its release label.
		/// </summary>
		private readonly string _specialVersion;

		/// <summary>
		/// Creates an instance of a Lornetec semantic version.
		/// </summary>
		/// <param name="version">The Nuget semantic version of the version.</param>
		/// <param name="specialVersion">The "special version"</param>
		public LornetecSemanticVersion(SemanticVersion version, string specialVersion)
		{
			_version = version;
			_specialVersion = specialVersion;
		}

		/// <summary>
		/// Gets the NuGet semantic version.
		/// </summary>
		public SemanticVersion SemanticVersion => _version;

		/// <summary>
		/// Gets the special version.
		/// </summary>
		public string SpecialVersion => _specialVersion;
	}
}
