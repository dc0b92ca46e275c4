namespace Lornetec.FileManager;
using Newtonsoft.Json;
/// <summary>
/// Result wrapper; the kind tag sits beside an untyped value.
/// </summary>
public interface ISuccessResult
{
	[JsonProperty("kind", NullValueHandling = NullValueHandling.Ignore)]
	ESuccessResultKind Kind { get; set; }
	/// <summary>
	/// Declared as object, so no type information is carried for it.
	/// </summary>
	[JsonProperty("value", NullValueHandling = NullValueHandling.Ignore)]
	object Value { get; set; }
}
