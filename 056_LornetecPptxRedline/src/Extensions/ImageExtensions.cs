/*
 * Encodes a picture frame's image as JPEG bytes through an in-memory stream.
 */
using Aspose.Slides;
using System.IO;

namespace Lornetec.Pptx.Redline.Extensions {
  internal static class ImageExtensions {
    public static byte[] GetImageData(this IPictureFrame frame) {
      using var ms = new MemoryStream();
      frame.PictureFormat.Picture.Image.Image.Save(ms, ImageFormat.Jpeg);
      return ms.ToArray();
    }
  }
}
