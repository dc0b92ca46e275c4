/*
 * Describes a named, typed set of policy rules with optional timestamps.
 */
using System.Text.Json.Serialization;

namespace Lornetec.Sweeper.Engine.Policies
{
	public class Profile
	{
		public const string DefaultProfileName = "Standard Clean";

		/// <summary>
		/// A fresh GUID string per instance unless set at init.
		/// </summary>
		public string Id { get; init; } = Guid.NewGuid().ToString();
		public string Name { get; init; } = DefaultProfileName;
		public ProfileType Type { get; init; } = ProfileType.User;
		public DateTime? Created { get; init; }
		public DateTime? Updated { get; init; }

		public List<PolicyRule> Rules { get; set; } = [];
	}
}
