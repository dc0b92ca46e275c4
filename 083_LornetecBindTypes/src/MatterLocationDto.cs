using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Where a matter is homed, a discriminated union on <c>kind</c>.
/// </summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "kind")]
[JsonDerivedType(typeof(MatterLocationDmsDto), "dms")]
[JsonDerivedType(typeof(MatterLocationLocalDto), "local")]
public abstract record MatterLocationDto;
