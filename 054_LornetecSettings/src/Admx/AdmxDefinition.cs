/*
 * Plain data holders describing an ADMX definition: a target namespace and prefix, plus lists of
 * categories, supported-on entries and registry types pairing a key namespace with a .NET type.
 */
using System;
using System.Collections.Generic;

namespace Lornetec.Settings.Admx
{
  public sealed class AdmxDefinition
  {
    /// <summary>
    /// Required, so each object initializer must assign it, overriding this empty default.
    /// </summary>
    public required string TargetNamespace { get; init; } = string.Empty;

    public required string TargetPrefix { get; init; } = string.Empty;

    /// <summary>
    /// Starts as an empty list rather than null, so callers can add to it or iterate it without a
    /// null check.
    /// </summary>
    public List<AdmxCategoryDef> Categories { get; init; } = [];

    public List<AdmxSupportedOnDef> SupportedOn { get; init; } = [];

    public List<AdmxRegistryType> RegistryTypes { get; init; } = [];
  }

  public sealed class AdmxCategoryDef(string name, string displayNameKey)
  {
    public string Name { get; } = name;

    public string DisplayNameKey { get; } = displayNameKey;
  }

  public sealed class AdmxSupportedOnDef(string name, string displayNameKey)
  {
    public string Name { get; } = name;

    public string DisplayNameKey { get; } = displayNameKey;
  }

  public sealed class AdmxRegistryType(string keyNamespace, Type type)
  {
    public string KeyNamespace { get; } = keyNamespace;

    public Type Type { get; } = type;
  }
}
