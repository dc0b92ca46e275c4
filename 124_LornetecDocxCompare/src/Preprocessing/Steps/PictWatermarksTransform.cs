using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Docx.Schema.XNames;
using Lornetec.Xml;
using Lornetec.Utilities.NetStandard.Extensions;
using System.Collections.Generic;
using System.Linq;
namespace Lornetec.Docx.Compare.Preprocessing.Steps;
/// <summary>
/// The 'pict' element is now deprecated in 'wordprocessingml' and replaced
/// by the more modern 'drawing'.
///
/// However 'pict' is still used to define watermarks in headers.
///
/// Watermark 'pict' elements found in header parts, outside of structured
/// document tags, are wrapped in a 'watermark' element during the comparison
/// and unwrapped again afterwards.
///
/// Nothing is wrapped when watermarks are being compared.
/// </summary>
internal class PictWatermarksTransform : IProcessingStep
{
    private readonly bool _configCompareWatermarks;

    public PictWatermarksTransform(PreprocessingContext context) =>
        _configCompareWatermarks = context.DocxCompareConfig.CompareWatermarks;

    public void Preprocess(DocxDocument document)
    {
        // When watermarks are compared, they stay as plain pict elements in the header.
        if (_configCompareWatermarks)
        {
            return;
        }

        document.MainDocxPart.HeaderParts
            .SelectMany(p => p.XRoot?.Descendants(W.pict)
                .Where(pict => pict.IsWatermarkPict(p)) ?? Enumerable.Empty<XElement>())
            .Where(pict => pict.Ancestors().All(ancestor => ancestor.Name != W.sdt))
            .ToList()
            .ForEach(pict =>
            {
                var watermark = new XElement(DR.watermark);
                // The pict is replaced first and then added into the wrapper, so it keeps its
                // position in the header.
                pict.ReplaceWith(watermark);
                watermark.Add(pict);
            });
    }

    public void Postprocess(DocxDocument document)
    {
        document.MainDocxPart.HeaderParts
            .SelectMany(p => p.XRoot?.Descendants(DR.watermark) ?? Enumerable.Empty<XElement>())
            .ToList()
            .ForEach(watermark =>
            {
                // Each wrapper is expected to hold exactly one child, the pict; Single throws
                // otherwise.
                var child = watermark.Elements().Single();
                child.Remove();
                // The child is detached before the wrapper is replaced so that it moves into the
                // wrapper's position.
                watermark.ReplaceWith(child);
            });
    }
}
