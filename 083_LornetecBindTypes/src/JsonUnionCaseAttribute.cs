/*
 * Declares one case of a JSON union on the union's base class: the case's type, plus an optional
 * property that must be present and, optionally, its raw JSON value.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
public sealed class JsonUnionCaseAttribute : Attribute
{
  private readonly Type caseType;

  public JsonUnionCaseAttribute(Type type)
  {
    caseType = type;
  }

  public Type Type => caseType;

  /// <summary>
  /// Name of a property that must be present for this case to match. Left null, the case matches
  /// any object and acts as the fallback.
  /// </summary>
  public string? Property { get; init; }

  /// <summary>
  /// Compared against the property's raw JSON text, so a string value must include its quotes, for
  /// example "\"card\"", while a number is written as 1.
  /// </summary>
  public string? Value { get; init; }
}
