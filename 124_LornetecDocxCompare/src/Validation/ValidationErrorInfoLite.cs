/*
 * Holds the description, XPath and part URI of an Open XML validation error as plain strings, with
 * value equality over all three, so errors can be deduplicated and compared by content. Instances
 * come either from an SDK error through From or directly from three strings.
 */
using DocumentFormat.OpenXml.Validation;
using System;

namespace Lornetec.Docx.Compare.Validation
{
  /// <summary>
  /// Since there is no info about this OpenXml validation class documented, 
  /// I've created this class for tracking and logging validation errors.
  /// </summary>
  public class ValidationErrorInfoLite : IEquatable<ValidationErrorInfoLite>
  {
    private readonly string mDescription;
    private readonly string mXPath;
    private readonly string mPartUri;
    public string Description => mDescription;
    public string XPath => mXPath;
    public string PartUri => mPartUri;

    public string LongDescription => $"{Description} @ {XPath} [{PartUri}]";

    private ValidationErrorInfoLite(ValidationErrorInfo vei)
    {
      mDescription = vei.Description;
      // An error without a location gets empty strings for XPath and part URI, which keeps null
      // out of those fields for LongDescription, equality and hashing.
      mXPath = vei.Path?.XPath ?? string.Empty;
      mPartUri = vei.Path?.PartUri?.ToString() ?? string.Empty;
    }

    public static ValidationErrorInfoLite From(ValidationErrorInfo vei)
    {
      return new ValidationErrorInfoLite(vei);

    }

    internal ValidationErrorInfoLite(string description, string xPath, string partUri)
    {
      mDescription = description;
      mXPath = xPath;
      mPartUri = partUri;
    }

    public override string ToString()
    {
      return LongDescription;
    }

    public bool Equals(ValidationErrorInfoLite other)
    {
      if (other == null) return false;
      if (ReferenceEquals(this, other)) return true;
      return Description == other.Description
          && XPath == other.XPath
          && PartUri == other.PartUri;
    }

    public override bool Equals(object obj)
    {
      if (obj == null) return false;
      if (ReferenceEquals(this, obj)) return true;
      return (obj is ValidationErrorInfoLite other) && Equals(other);
    }

    public override int GetHashCode()
    {
      // Combines the three hashes with the multiply-by-397 and XOR pattern; it uses the same
      // fields as Equals, so equal instances hash alike.
      return ((Description.GetHashCode() * 397) ^ XPath.GetHashCode()) * 397 ^ PartUri.GetHashCode();
    }
  }
}
