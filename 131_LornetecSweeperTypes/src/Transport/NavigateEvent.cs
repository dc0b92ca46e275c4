using Lornetec.Metadata.WebHost;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Sweeper.Types.Transport
{
	/// <summary>
	/// INavigateEvent implementation carrying the navigation destination.
	/// </summary>
	[Serializable]
	[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
	public record NavigateEvent : INavigateEvent
	{
		/// <summary>
		/// Required means object initialisers must set Destination at compile time.
		/// </summary>
		public required ENavigationTarget Destination { get; set; }
	}
}
