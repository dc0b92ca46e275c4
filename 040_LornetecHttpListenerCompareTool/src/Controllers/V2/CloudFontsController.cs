using System.Text.Json.Serialization;
using Lornetec.HttpListener.CompareTool.Services;
using Microsoft.AspNetCore.Mvc;

namespace Lornetec.HttpListener.CompareTool.Controllers.V2;

/// <summary>
/// Response payload for the cloud font family listing.
/// </summary>
/// <param name="Faces">The individual font faces available for the requested family.</param>
public record CloudFontFacesResponse([property: JsonPropertyName("faces")] IReadOnlyList<CloudFontFace> Faces);

/// <summary>
/// REST endpoints that expose the cloud font library: a listing of the faces of a font family
/// and the byte content of each face. The responses are sent with a Cache-Control header.
/// </summary>
[ApiController]
[Route("v2/redline-in-email/fonts")]
public class CloudFontsController : ControllerBase
{
    private readonly ICloudFontLibrary _library;

    /// <summary>
    /// Constructor.
    /// </summary>
    public CloudFontsController(ICloudFontLibrary library)
    {
        _library = library;
    }

    /// <summary>
    /// Lists the available faces for a font family, or 404 when the family is unknown.
    /// </summary>
    /// <param name="family">The font family name (for example <c>"Courier New"</c>).</param>
    [HttpGet("")]
    public IActionResult Faces(string family)
    {
        var faces = _library.Faces(family);
        // An empty list is treated as an unknown family, so a family with no faces yields 404
        // rather than an empty listing.
        if (faces.Count == 0)
        {
            return NotFound();
        }
        // The cache header is set only on success, so 404 responses carry no Cache-Control; 86400
        // seconds is one day, private to the caller.
        Response.Headers.CacheControl = "private, max-age=86400";
        return Ok(new CloudFontFacesResponse(faces));
    }

    /// <summary>
    /// Serves the byte content of a specific face, or 404 when the family/name combination is unknown.
    /// </summary>
    /// <param name="family">The font family name.</param>
    /// <param name="name">The face's file name as returned by the faces listing.</param>
    [HttpGet("file")]
    public IActionResult FontFile(string family, string name)
    {
        var path = _library.FacePath(family, name);
        // A null path means the family and name pair is unknown; whatever FacePath does to resolve
        // it decides which files can be served.
        if (path == null)
        {
            return NotFound();
        }

        // Only a case-insensitive .otf suffix gives font/otf; every other path, whatever its
        // extension, is sent as font/ttf.
        var contentType = path.EndsWith(".otf", System.StringComparison.OrdinalIgnoreCase)
            ? "font/otf"
            : "font/ttf";
        Response.Headers.CacheControl = "private, max-age=86400";
        // PhysicalFile streams from disk, so a file that disappears after FacePath returns fails
        // at send time instead of returning 404.
        return PhysicalFile(path, contentType);
    }
}
