/*
 * Recolors a Word object in place so that its fills and visible outlines all use one hex color.
 * Shade first gathers the object's descendants, leaving out anything inside nested paragraphs. It
 * then rewrites DrawingML shape properties and VML shape attributes. For any chart the object
 * references by relationship id, it edits that chart part's root. Charts reuse the DrawingML path
 * through a chart-level spPr that is found or created. Describe builds a short text label for the
 * object's kind and is separate from shading.
 */
using Lornetec.Docx.Format;
using Lornetec.Xml;

using Lornetec.Docx.Schema.XNames;

namespace Lornetec.Docx.RedlineSideBySide;

/// <summary>
/// Shades a Word object, flattening its formatting into a single color. Handles
/// shapes, lines, pictures, and charts.
/// </summary>
internal static class ObjectShader
{
    // Elements that define a shape's fill.
    private static readonly XName[] fillLocalNames =
    [
        A.noFill,
        A.solidFill,
        A.gradFill,
        A.blipFill,
        A.pattFill,
        A.grpFill,
    ];

    // Elements that define a shape's size/position.
    private static readonly XName[] sizeLocalNames =
    [
        A.xfrm,
        A.custGeom,
        A.prstGeom,
    ];

    /// <summary>
    /// Names of VML elements whose fill and stroke attributes Shade overwrites.
    /// </summary>
    private static readonly HashSet<XName> m_vmlShapes =
    [
        VML.shape,
        VML.rect,
        VML.roundrect,
        VML.oval,
        VML.Namespace + "arc",
        VML.Namespace + "curve",
        VML.Namespace + "polyline",
        VML.Namespace + "line",
        VML.Namespace + "image",
    ];

    /// <summary>
    /// fill is a hex RGB value without '#': it goes as-is into srgbClr val and with a '#' prefix
    /// into VML attributes, so "FF0000" becomes fillcolor "#FF0000".
    /// </summary>
    public static void Shade(XElement obj, DocxPart part, string fill)
    {
        // Collected into an array up front so the loops below can remove and add elements without
        // changing a sequence that is still being enumerated.
        XElement[] descendants = [.. Descendants(obj)];

        foreach (XElement e in descendants.Where(e => e.Name == PIC.spPr || e.Name == WPS.spPr))
        {
            ShadeDrawing(e, fill);
        }

        foreach (XElement e in descendants.Where(e => m_vmlShapes.Contains(e.Name)))
        {
            e.Elements(VML.Namespace + "fill").Remove();
            e.SetAttributeValue("filled", "t");
            e.SetAttributeValue("fillcolor", $"#{fill}");

            // A stroked=false shape has no visible outline, so don't go make it visible.
            string stroked = e.Attribute("stroked")?.Value;
            // Only an explicit "f" or "false" counts as no outline; a missing stroked attribute
            // still gets the stroke color.
            if (stroked != "f" && stroked != "false")
            {
                e.SetAttributeValue("strokecolor", $"#{fill}");

                // A stroke child's own color overrides strokecolor.
                foreach (XElement s in e.Elements(VML.stroke))
                {
                    s.Attribute("color")?.Remove();
                }
            }
        }

        foreach (XElement chart in descendants.Where(e => e.Name == A.graphicData)
            .Where(e => e.Attribute("uri")?.Value == "http://schemas.openxmlformats.org/drawingml/2006/chart")
            .Elements(C.chart))
        {
            // A chart whose id does not resolve, or whose part has no root, is skipped silently.
            if (chart.Attribute(R.id)?.Value is string id && part.TryGetPartById(id, out DocxPart cPart) && cPart.XRoot is XElement cRoot)
            {
                ShadeChart(cRoot, fill);
            }
        }
    }

    /// <summary>
    /// Ancestors are checked only up to obj, so a w:p that contains obj itself does not hide
    /// everything, while a w:p inside a text box within obj does.
    /// </summary>
    private static IEnumerable<XElement> Descendants(XElement obj)
    {
        // Skip anything inside a paragraph nested within the object, such as text box content.
        return obj.Descendants().Where(e => !e.Ancestors().TakeWhile(x => x != obj).Any(x => x.Name == W.p));
    }

    private static void ShadeDrawing(XElement spPr, string fill)
    {
        // Every existing fill choice, including noFill, is dropped so that only the new solid fill
        // remains.
        spPr.Elements().Where(e => fillLocalNames.Contains(e.Name)).Remove();

        // The new fill goes after the last transform or geometry element, keeping it behind them
        // in element order; with none present it goes first.
        XElement after = spPr.Elements().LastOrDefault(e => sizeLocalNames.Contains(e.Name));
        if (after != null)
        {
            after.AddAfterSelf(CreateSolidFill(fill));
        }
        else
        {
            spPr.AddFirst(CreateSolidFill(fill));
        }

        // Outline, if present.
        if (spPr.Element(A.ln) is XElement ln)
        {
            // The outline is recolored only when it already has a visible fill, so an ln with
            // noFill or with no fill child keeps its look.
            if (ln.Elements().Any(e => fillLocalNames.Contains(e.Name) && e.Name != A.noFill))
            {
                ln.Elements().Where(e => fillLocalNames.Contains(e.Name)).Remove();
                ln.AddFirst(CreateSolidFill(fill));
            }
        }
    }

    private static XElement CreateSolidFill(string fill)
    {
        return new XElement(A.solidFill, new XElement(A.srgbClr, new XAttribute("val", fill)));
    }

    private static void ShadeChart(XElement chartSpace, string fill)
    {
        // Any existing roundedCorners is replaced with val 0, placed after date1904 or lang when
        // present, otherwise first.
        chartSpace.Element(C.Namespace + "roundedCorners")?.Remove();

        var roundedCorners = new XElement(C.Namespace + "roundedCorners", new XAttribute("val", "0"));

        XElement last = chartSpace.Elements().LastOrDefault(e => e.Name == (C.Namespace + "date1904") || e.Name == (C.Namespace + "lang"));
        if (last != null)
        {
            last.AddAfterSelf(roundedCorners);
        }
        else
        {
            chartSpace.AddFirst(roundedCorners);
        }

        XElement spPr = chartSpace.Element(C.Namespace + "spPr");
        if (spPr == null)
        {
            // The <c:spPr> must be after the <c:chart>
            spPr = new XElement(C.Namespace + "spPr");
            if (chartSpace.Element(C.chart) is not XElement chart)
            {
                // Without a c:chart, no spPr is added and only the roundedCorners change remains.
                return;
            }

            chart.AddAfterSelf(spPr);
        }

        ShadeDrawing(spPr, fill);
    }

    public static string Describe(XElement obj)
    {
        // An AlternateContent is described by the first child of its Choice, e.g.
        // "alternateContent:drawing/inline/chart".
        if (obj.Name == MC.AlternateContent)
        {
            XElement inner = obj.Element(MC.Choice)?.Elements().FirstOrDefault();
            return $"alternateContent:{(inner is not null ? Describe(inner) : "empty")}";
        }

        string kind = obj.Name.LocalName;

        if (obj.Name == W.drawing)
        {
            string what = obj.Elements().FirstOrDefault()?.Name.LocalName ?? "empty";
            string uri = obj.Descendants(A.graphicData).FirstOrDefault()?.Attribute("uri")?.Value ?? "";
            // With no graphicData uri, LastIndexOf gives -1 and Substring(0) returns "", so the
            // label ends in a slash.
            int i = uri.LastIndexOf('/');
            return $"{kind}/{what}/{uri.Substring(i + 1)}";
        }

        if (obj.Name == W.pict || obj.Name == W.@object)
        {
            // Names the first VML-namespace child other than the shapetype definition.
            return $"{kind}/{obj.Elements().FirstOrDefault(e => e.Name.Namespace == VML.shape.Namespace && e.Name != VML.shapetype)?.Name.LocalName ?? "other"}";
        }

        return kind;
    }
}
