/*
 * Downloads a remote document to a local file in two steps. First, GetDownloadUriAsync picks an
 * absolute HTTPS URL. For descriptors flagged for version lookup it resolves the URL through the
 * injected REST client; otherwise it reads the stored downloadUrl field. DownloadAsync then
 * streams the response body into the destination file with the injected HttpClient. Both steps
 * turn any other failure into an InputFileException, so callers handle one exception type.
 */
using Lornetec.Culture;
using Lornetec.Dms.Quaritra.Rest;
using Lornetec.Utilities.NetStandard.Files;
using System.Globalization;
using Lornetec.Dms.InputFile;
using Newtonsoft.Json.Linq;

namespace Lornetec.Dms.Quaritra;

/// <summary>
/// Downloads an Renvobex 365 document version by resolving its download URL and
/// fetching it over HTTPS.
/// </summary>
public sealed class HttpQuaritraDownloadStrategy : IQuaritraDownloadStrategy
{
  private readonly HttpClient httpClient;
  private readonly IQuaritraRestClient restClient;

  public HttpQuaritraDownloadStrategy(HttpClient httpClient, IQuaritraRestClient restClient)
  {
    this.httpClient = httpClient;
    this.restClient = restClient;
  }

  public async Task DownloadAsync(
    QuaritraFileDescriptor descriptor,
    FilePath destination,
    CancellationToken cancellationToken)
  {
    // This call sits outside the try below because GetDownloadUriAsync already reports its
    // failures as InputFileException.
    var downloadUri = await GetDownloadUriAsync(descriptor, cancellationToken).ConfigureAwait(false);

    try
    {
      // ResponseHeadersRead returns once headers arrive, so the body is copied to disk as it
      // streams rather than buffered in memory first.
      using var response = await httpClient
        .GetAsync(downloadUri, HttpCompletionOption.ResponseHeadersRead, cancellationToken)
        .ConfigureAwait(false);

      response.EnsureSuccessStatusCode();

      using var remoteStream = await response.Content
        .ReadAsStreamAsync(cancellationToken)
        .ConfigureAwait(false);

      // File.Create overwrites any existing file at this path.
      using var localStream = File.Create((string)destination.EnsureWritable());
      await remoteStream.CopyToAsync(localStream, cancellationToken).ConfigureAwait(false);
    }
    catch (Exception ex) when (ex is not InputFileException)
    {
      // HTTP status errors from EnsureSuccessStatusCode, IO errors and cancellation are all
      // wrapped here with the file name, keeping the cause as the inner exception.
      throw new InputFileException(
        $"Downloading '{descriptor.OriginalFileName}' from Renvobex 365 failed: {ex.Message}", ex);
    }
  }

  private async Task<Uri> GetDownloadUriAsync(QuaritraFileDescriptor descriptor, CancellationToken cancellationToken)
  {
    try
    {
      Uri downloadUri;

      // A drive item resolves its download URL from Renvobex 365 (the latest version
      // when none is stored) rather than reusing a stored URL.
      if (IsDriveItemDescriptor(descriptor))
      {
        // The tenantUrl field is required on this branch; a missing one throws before any REST
        // call is made.
        downloadUri = await ResolveLatestDriveItemDownloadUriAsync(
          descriptor,
          GetRequiredField(descriptor, "tenantUrl"),
          cancellationToken).ConfigureAwait(false);
      }
      else
      {
        // Without the lookup flag a stored downloadUrl is required; if it is absent, the localized
        // no-download-URL message is thrown.
        var downloadUrl = ReadField(descriptor, "downloadUrl")
                          ?? throw MissingDownloadUrlException(descriptor);

        downloadUri = ParseDownloadUri(downloadUrl);
      }

      // This check covers both branches, so a URL resolved from Renvobex 365 must also be HTTPS.
      if (downloadUri.Scheme != Uri.UriSchemeHttps)
        throw InvalidDownloadUrlException();

      return downloadUri;
    }
    catch (Exception ex) when (ex is not InputFileException)
    {
      // REST client exceptions are rewrapped keeping their message, while InputFileException from
      // the steps above passes through unchanged.
      throw new InputFileException(ex.Message, ex);
    }
  }

  /// <summary>
  /// True only when lornetecVersionLookup in FileLocation is a JSON boolean set to true; a missing
  /// key, a string such as "true", or false selects the stored-URL branch.
  /// </summary>
  private static bool IsDriveItemDescriptor(QuaritraFileDescriptor descriptor) =>
    descriptor.FileLocation["lornetecVersionLookup"] is Newtonsoft.Json.Linq.JValue value &&
    value.Type == Newtonsoft.Json.Linq.JTokenType.Boolean &&
    value.Value<bool>();

  /// <summary>
  /// Resolves the download URL on Renvobex 365 for the drive item's version, looking up
  /// the latest version when the descriptor has none.
  /// </summary>
  private async Task<Uri> ResolveLatestDriveItemDownloadUriAsync(
    QuaritraFileDescriptor descriptor,
    string tenantUrl,
    CancellationToken cancellationToken)
  {
    // siteId comes from the url field and listId from siteUrl; both must be present or an
    // InputFileException is thrown.
    var tenant = QuaritraTenantUrl.Normalize(tenantUrl);
    var siteId = GetRequiredField(descriptor, "url");
    var listId = GetRequiredField(descriptor, "siteUrl");
    var driveItemId = ReadField(descriptor, "driveItemId");
    var version = descriptor.Version;

    // With no stored version, the latest version is fetched; a stored driveItemId is kept, and
    // only a missing one is filled from that result.
    if (version is null)
    {
      var latest = await restClient
        .GetLatestVersionAsync(tenant, siteId, listId, cancellationToken)
        .ConfigureAwait(false);

      // A null result means the document has no versions, reported with the localized message
      // naming the file.
      if (latest is null)
      {
        throw new InputFileException(string.Format(
          CultureInfo.CurrentCulture,
          Messages.Quaritra_NoVersions_Format,
          descriptor.OriginalFileName));
      }

      version = latest.Version;
      driveItemId ??= latest.DriveItemId;
    }

    return await restClient
      .GetVersionDownloadUrlAsync(tenant, siteId, listId, driveItemId, ReadField(descriptor, "driveType"), version, cancellationToken)
      .ConfigureAwait(false);
  }

  private static string GetRequiredField(QuaritraFileDescriptor descriptor, string name) =>
    ReadField(descriptor, name)
    ?? throw new InputFileException(
      $"Renvobex 365 document is missing '{name}'; cannot resolve its download URL.");

  private static string? ReadField(QuaritraFileDescriptor descriptor, string name) =>
    descriptor.ReadField(name);

  private static InputFileException MissingDownloadUrlException(QuaritraFileDescriptor descriptor) =>
    new(string.Format(CultureInfo.CurrentCulture, Messages.Quaritra_NoDownloadUrl_Format, descriptor.OriginalFileName));

  /// <summary>
  /// Only absolute URIs parse; a relative value such as /docs/a.pdf throws the same exception as a
  /// non-HTTPS scheme.
  /// </summary>
  private static Uri ParseDownloadUri(string value) =>
    Uri.TryCreate(value, UriKind.Absolute, out var uri)
      ? uri
      : throw InvalidDownloadUrlException();

  private static InputFileException InvalidDownloadUrlException() =>
    new("Renvobex 365 did not return a valid HTTPS download URL.");
}
