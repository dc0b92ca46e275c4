using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Polymorphic destination for a pack. The discriminator <c>kind</c>
/// selects the variant.
/// </summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "kind")]
[JsonDerivedType(typeof(PackOptionsDestinationFileDto), "file")]
[JsonDerivedType(typeof(PackOptionsDestinationEmailDto), "email")]
[JsonDerivedType(typeof(PackOptionsDestinationDmsDto), "dms")]
public abstract record PackOptionsDestinationDto;
