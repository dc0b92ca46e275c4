extern alias activation;

using activation::Lornetec.Licensing.Activation.Activator;
using Lornetec.Licensing.Validation;

namespace Lornetec.Sweeper.Types;

/// <summary>
///   Process-wide access to the Clean tier's licensing pipeline, so callers without a licensing
///   reference of their own can still ask whether Clean is licensed.
/// </summary>
public static class CleanLicenseLocator
{
  /// <summary>The Clean activator. Null → the Clean tier is unlicensed (free tiers).</summary>
  public static ILicenseActivator? Activator { get; set; }

  /// <summary>The offline license validator. Null → unlicensed.</summary>
  public static IOfflineLicenseValidator? Validator { get; set; }

  /// <summary>The current Clean license snapshot (offline-validated), or null when not wired/activated.</summary>
  public static LicenseSnapshot? Current => Validator?.Validate();
}
