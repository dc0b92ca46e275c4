using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using Xunit;

namespace Lornetec.Shell.Tests
{
    /// <summary>
    /// IconExtensions loads its icons from pack://application:,,,/Lornetec.WPF;component/Resources/&lt;name&gt;,
    /// which WPF finds as "resources/&lt;name&gt;" in the assembly's Lornetec.WPF.g.resources. Lornetec.WPF is
    /// net10.0-windows, so it is loaded here from its file for its resources and GetIconResourceName only.
    /// </summary>
    public class IconResourcesTests
    {
        [Fact]
        public void EveryIconNameIconExtensionsBuilds_IsAPngInGResources()
        {
            var assembly = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "Lornetec.WPF.dll"));
            var getIconResourceName = assembly.GetType("Lornetec.WPF.Extensions.IconExtensions", true)
                .GetMethod("GetIconResourceName", BindingFlags.Public | BindingFlags.Static);

            // GetNewIcon's names (16px), through the mapping itself, with the file.png fallback
            var expected = new Dictionary<string, int>();
            foreach (var extension in new[] { "xlsx", "xlsm", "xls", "csv", "docx", "odt", "docm", "doc", "pptx",
                         "pptm", "ppt", "pdf", "rtf", "txt", "md", "xlsel", "zip", "" })
            {
                expected[(string)getIconResourceName.Invoke(null, new object[] { extension })] = 16;
            }
            // GetSmallIcon16 / GetLargeIcon32 / GetHugeIcon48: <kind><size>.png
            foreach (var kind in new[] { "excel", "powerpoint", "txt", "pdf", "word" })
            foreach (var size in new[] { 16, 32, 48 })
            {
                expected[kind + size + ".png"] = size;
            }

            using var stream = assembly.GetManifestResourceStream("Lornetec.WPF.g.resources");
            Assert.NotNull(stream);
            using var reader = new ResourceReader(stream);
            foreach (var (name, size) in expected)
            {
                reader.GetResourceData("resources/" + name, out _, out var data);
                // a stream entry: 4-byte length, then the PNG (signature, IHDR width and height big-endian)
                var png = data.Skip(4).ToArray();
                Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4));
                Assert.Equal(size, png[16] << 24 | png[17] << 16 | png[18] << 8 | png[19]);
                Assert.Equal(size, png[20] << 24 | png[21] << 16 | png[22] << 8 | png[23]);
            }
        }
    }
}
