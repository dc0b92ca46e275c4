using System.Collections.Generic;

namespace Lornetec.HttpListener.CompareTool.Services;

/// <summary>
/// The cloud font families the listener can serve: the faces of a family and the file of each face.
/// </summary>
public interface ICloudFontLibrary
{
    /// <summary>The faces of `family`; empty when the family is unknown.</summary>
    IReadOnlyList<CloudFontFace> Faces(string family);

    /// <summary>The full path of face `file` of `family`, or null when there is no such font file.</summary>
    string? FacePath(string family, string file);
}
