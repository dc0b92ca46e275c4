/*
 * Supplies a fixed string to SharpZipLib as entry content, encoded as UTF-8 bytes in an in-memory
 * stream.
 */
using ICSharpCode.SharpZipLib.Zip;
using System.Text;
using System.IO;

namespace App.ZipStaticData
{
    class StringDataSource : IStaticDataSource
    {
        private readonly string content;
        internal StringDataSource(string content)
        {
            this.content = content;
        }
        public Stream GetSource()
        {
            // A new stream per call means each read starts at the beginning; null content throws
            // here, not in the constructor.
            return new MemoryStream(System.Text.Encoding.UTF8.GetBytes(content));
        }
    }
}
