/*
 * Adapts a string to SharpZipLib's IStaticDataSource so its UTF-8 bytes can be used as zip entry
 * content.
 */
namespace Lornetec.ExceptionHandling
{
  using System.IO;
  using System.Text;
  using global::ICSharpCode.SharpZipLib.Zip;


  internal sealed class StringDataSource : IStaticDataSource
  {
    internal StringDataSource(string data) => m_data = data;
    /// <summary>
    /// Each call encodes again into a new stream, so the source can be read more than once.
    /// </summary>
    public Stream GetSource() => new MemoryStream(Encoding.UTF8.GetBytes(m_data));

    #region Private Members

    private readonly string m_data;

    #endregion
  }
}
