using System.IO.Compression;
using System.Xml.Linq;

namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>
/// The starter front-matter templates embedded with the library for <c>builtIn:</c> layout
/// specs, plus the wiring that dresses a template with a request's details.
/// </summary>
internal static class BuiltInCovers
{
    private static readonly XNamespace W = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";

    /// <summary>The built-in specs and the embedded template each points at.</summary>
    private static readonly (string Spec, string File)[] Bundled =
    [
        ("builtIn:cover@2", "cover.docx"),
        ("builtIn:cover-us@1", "cover-us.docx"),
    ];

    /// <summary>The embedded starter template for a <c>builtIn:</c> layout spec; the first
    /// template when the spec is unknown.</summary>
    public static byte[] Template(string layout)
    {
        // An unknown spec makes FirstOrDefault return the default tuple, whose File is null, so
        // the first bundled template is used.
        var file = Bundled.FirstOrDefault(l => l.Spec == layout).File ?? Bundled[0].File;
        using var stream = typeof(BuiltInCovers).Assembly.GetManifestResourceStream(
            $"Lornetec.Bind.Pdf.Assemble.Covers.{file}")
            ?? throw new InvalidOperationException($"built-in cover {file} is not embedded");
        using var memory = new MemoryStream();
        stream.CopyTo(memory);
        return memory.ToArray();
    }

    /// <summary>
    /// The template with the request's details dressed in: the default font and body size,
    /// the cover heading, title and small text sizes derived from the request, the page size
    /// from the paper, and centre and right tabs placed on the resulting text width.
    /// </summary>
    public static byte[] Dressed(
        FrontMatterRequest request,
        PaperSize paper)
    {
        // Every part is copied out first so the template archive can close before the edited
        // package is written.
        var files = new Dictionary<string, byte[]>(StringComparer.Ordinal);
        using (var template = new ZipArchive(
            new MemoryStream(Template(request.CoverLayout), writable: false),
            ZipArchiveMode.Read))
        {
            foreach (var entry in template.Entries)
            {
                using var content = new MemoryStream();
                using (var source = entry.Open()) source.CopyTo(content);
                files[entry.FullName] = content.ToArray();
            }
        }

        var font = FrontMatterDocx.FontName(request.Font);
        // A missing styles part, docDefaults, rPrDefault, rPr or rFonts element throws instead of
        // leaving the defaults undressed.
        files["word/styles.xml"] = Dress(files["word/styles.xml"], styles =>
        {
            var defaults = styles.Root!.Element(W + "docDefaults")!
                .Element(W + "rPrDefault")!.Element(W + "rPr")!;
            foreach (var attribute in defaults.Element(W + "rFonts")!.Attributes())
                attribute.Value = font;
            SetSize(defaults, request.BodySizePt);
            foreach (var style in styles.Root.Elements(W + "style"))
            {
                // Derived sizes: a 14 pt heading gives an 18.2 pt title, and an 11 pt body gives
                // 9.9 pt small text.
                var size = (string?)style.Attribute(W + "styleId") switch
                {
                    "CoverHeading" => (double?)request.HeadingSizePt,
                    "CoverTitle" => request.HeadingSizePt * 1.3,
                    "CoverSmall" => request.BodySizePt * 0.9,
                    _ => null,
                };
                if (size is { } points)
                    SetSize(style.Element(W + "rPr")!, points);
            }
        });
        files["word/document.xml"] = Dress(files["word/document.xml"], doc =>
        {
            // Single demands exactly one page size and one margin element, so a template may hold
            // only one section.
            var pageSize = doc.Descendants(W + "pgSz").Single();
            pageSize.SetAttributeValue(W + "w", W3(paper.Width));
            pageSize.SetAttributeValue(W + "h", W3(paper.Height));
            var margins = doc.Descendants(W + "pgMar").Single();
            // Text width in twentieths of a point: a 612 pt page is 12240, less 1440 per side
            // leaves 9360, putting the centre tab at 4680.
            var content = (int)Math.Round(paper.Width * 20)
                - (int)margins.Attribute(W + "left")!
                - (int)margins.Attribute(W + "right")!;
            foreach (var tab in doc.Descendants(W + "tabs").Elements(W + "tab"))
            {
                var value = (string?)tab.Attribute(W + "val");
                if (value is "center" or "right") tab.SetAttributeValue(
                    W + "pos", (value == "center" ? content / 2 : content)
                        .ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        });
        return DocxPackage.Write(files, CompressionLevel.Fastest);

        static void SetSize(XElement rPr, double points)
        {
            // Sizes are stored in half-points and midpoints round to even: 10.25 pt gives 20, 10.5
            // pt gives 21.
            var halfPoints = ((int)Math.Round(points * 2)).ToString(
                System.Globalization.CultureInfo.InvariantCulture);
            rPr.Element(W + "sz")!.SetAttributeValue(W + "val", halfPoints);
            rPr.Element(W + "szCs")!.SetAttributeValue(W + "val", halfPoints);
        }

        static string W3(double points) => ((int)Math.Round(points * 20))
            .ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    private static byte[] Dress(byte[] part, Action<XDocument> edit)
    {
        var document = XDocument.Load(new MemoryStream(part, writable: false));
        edit(document);
        using var output = new MemoryStream();
        document.Save(output, SaveOptions.DisableFormatting);
        return output.ToArray();
    }
}
