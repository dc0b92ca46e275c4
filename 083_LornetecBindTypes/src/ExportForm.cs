using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// How an export's output is shaped, told apart in JSON by its kind.
/// </summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "kind")]
[JsonDerivedType(typeof(ExportFormSingle), "single")]
[JsonDerivedType(typeof(ExportFormPerDocument), "perDocument")]
[JsonDerivedType(typeof(ExportFormVolumes), "volumes")]
public abstract record ExportForm;
