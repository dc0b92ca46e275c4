/*
 * Wraps a document's JSON payload and file-location objects as an input file, reading named fields
 * with file-location values taking precedence. The constructor deep-copies both objects and caches
 * version, modified date and author; other properties read fields on each access. WithVersion
 * derives a descriptor for another version, and equality and ToString both rest on ResourcePath.
 */
using Lornetec.Culture;
using Lornetec.Dms.Quaritra.Rest;
using Lornetec.Dms.InputFile;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using Newtonsoft.Json.Linq;

namespace Lornetec.Dms.Quaritra;

public sealed class QuaritraFileDescriptor : IDmsInputFile, IInputFileMetadata
{
  private readonly JObject payload;
  private readonly JObject fileLocation;
  private readonly FileName originalFileName;
  private readonly string? version;
  private readonly string? modifiedDateText;
  private readonly string? modifiedByText;

  internal QuaritraFileDescriptor(
    FileName fileName,
    JObject payload,
    JObject fileLocation)
  {
    originalFileName = fileName;
    // Deep copies keep later changes to the caller's objects out of this descriptor; Payload and
    // FileLocation hand out these copies directly.
    this.payload = (JObject)payload.DeepClone();
    this.fileLocation = (JObject)fileLocation.DeepClone();

    version = ReadField("version");
    // The first alias found wins, so modified is used over modifiedDate when both exist.
    modifiedDateText = ReadField("modified") ?? ReadField("modifiedDate");
    modifiedByText = ReadField("modifiedBy") ?? ReadField("author");
  }

  public JObject Payload => payload;

  public JObject FileLocation => fileLocation;

  public FileSource Source => FileSource.Quaritra;

  public FileName DisplayFileName =>
    OriginalFileName.WithVersionSuffix(Version, ReadField("checkinComment"));

  public FileName OriginalFileName => originalFileName;

  /// <summary>
  /// Prefers the first 16 lowercase hex characters of the SHA-256 of the trimmed url, then raw
  /// driveItemId, id, documentId, else empty; a whitespace-only url counts as absent.
  /// </summary>
  public string DocumentId =>
    Hash(ReadField("url")) ??
    ReadField("driveItemId") ??
    ReadField("id") ??
    ReadField("documentId") ??
    string.Empty;

  public string DocumentScope => string.Empty;

  public string? Version => version;

  public string? MajorVersion
  {
    get
    {
      if (Version is null)
        return null;

      // The text before the first dot is the major part, so "3.2" gives "3" and "4" gives "4".
      var parts = Version.Split('.', StringSplitOptions.None);
      return parts.Length > 0 ? parts[0] : null;
    }
  }

  public string? DisplayVersion => Version;

  public string? DmsLink => ReadField("webUrl") ?? ReadField("url");

  public string? ModifiedDateText => modifiedDateText;

  public string? ModifiedByText => modifiedByText;

  public string ResourcePath
  {
    get
    {
      var tenantUrl = ReadField("tenantUrl");
      // A missing or empty tenantUrl selects the plain resource-path form; otherwise a tenant link
      // is built, passing absent url or siteUrl as empty strings.
      return string.IsNullOrEmpty(tenantUrl)
        ? QuaritraIdentifier.ResourcePath(OriginalFileName.ToString(), ReadField("url"), ReadField("siteUrl"), Version)
        : QuaritraIdentifier.Link(OriginalFileName.ToString(), ReadField("url") ?? "", ReadField("siteUrl") ?? "", Version, tenantUrl);
    }
  }

  /// <summary>
  /// Returns a copy of this descriptor pointing at the given version, leaving the
  /// original untouched.
  /// </summary>
  internal QuaritraFileDescriptor WithVersion(QuaritraLatestVersion latest)
  {
    // Cloning leaves this descriptor unchanged, and constructing a new one recomputes the cached
    // version and modified fields.
    var newFileLocation = (JObject)FileLocation.DeepClone();
    newFileLocation["version"] = latest.Version;

    if (latest.DriveItemId is not null)
      newFileLocation["driveItemId"] = latest.DriveItemId;

    var newPayload = (JObject)Payload.DeepClone();
    if (latest.CheckinComment is not null)
      newPayload["checkinComment"] = latest.CheckinComment;

    return new QuaritraFileDescriptor(OriginalFileName, newPayload, newFileLocation);
  }

  public bool Equals(IInputFile? other)
  {
    // Equality depends only on the ResourcePath text, whatever the other input's type.
    return other is not null && ResourcePath == other.ResourcePath;
  }

  public override string ToString() => ResourcePath;

  public string? ReadField(string name)
  {
    return fileLocation[name]?.Value<string>() ?? payload[name]?.Value<string>();
  }

  private static string? Hash(string? value) =>
    string.IsNullOrWhiteSpace(value) ? null : Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(NormalizeIdentity(value)))).ToLowerInvariant()[..16];

  private static string NormalizeIdentity(string? value) =>
    value?.Trim() ?? string.Empty;
}
