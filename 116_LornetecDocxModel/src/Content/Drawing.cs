/*
 * Wraps a w:drawing XML element in the docx model and offers edits for image alpha, shape fill,
 * shape outline and extension removal. Each edit works on the result of DrawingElement.Clone() and
 * hands it to the subclass's WithDrawing, which returns a new instance; the receiver's
 * DrawingElement property is never reassigned. The two subclasses differ only in output.
 * RunDrawingCore wraps the drawing in a w:r that carries style, a hidden flag, run ids and the
 * revision, while BlockDrawingCore emits the drawing element on its own. Both build that element
 * through ToXElementCore, which clones it and rewrites relationship ids against RelatedParts when
 * a part context is given.
 */
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.Linq;

using Lornetec.Docx.Model.Content.Custom;
using Lornetec.Docx.Model.Extensions;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Model.Styles;
using Lornetec.Docx.Model.Styles.PropertyContainers;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content;

public abstract class Drawing : RevisableDocxContentContainer<Drawing>
{
    /// <summary>
    /// Represents the root element of a drawing object in a document.
    /// 
    /// This element serves as the container for various properties and content defining the drawing, such as images, charts, or shapes.
    /// </summary>
    /// <remarks>
    /// This property is a read-only representation of an XML element containing all DrawML and WordprocessingML properties associated with the drawing.
    /// 
    /// The "w" prefix for WordprocessingML elements is an alias representing the actual namespace:
    /// http://schemas.openxmlformats.org/wordprocessingml/2006/main.
    /// 
    /// For more information on DrawML, see:
    /// http://schemas.openxmlformats.org/drawingml/2006/main.
    /// </remarks>
    [SuppressMessage("Usage", "CA2227: Change 'DrawingElement' into an writable collection property", Justification = "Usages all define a new instance")]
    protected IReadOnlyXElement DrawingElement { get; init; }
    
    /// <summary>
    /// Passed to RewriteRelationshipIds when the drawing is written out. Copies made by either
    /// constructor path hold the same dictionary reference, so a change made through one copy is
    /// visible in all of them.
    /// </summary>
    protected readonly Dictionary<string, ModelRelationship> RelatedParts;

    private readonly DrawingType _type;

    public DrawingType Type => _type;

    /// <summary>
    /// Computed on each access by AltTextReader over the DrawingML elements, given the descr and
    /// title attribute names; the result may be null.
    /// </summary>
    public string? AltText => AltTextReader.Read(
        DrawingElement,
        AltTextReader.DrawingMlElements,
        XNames.DMLUnprefixed.descr,
        XNames.DMLUnprefixed.title);

    /// <summary>
    /// Each subclass returns a copy of itself holding newDrawing, which lets the edit methods below
    /// return the same concrete type they were called on.
    /// </summary>
    protected abstract Drawing WithDrawing(IReadOnlyXElement newDrawing);

    /// <summary>
    /// Copies the drawing XML, type, related parts and revision; subclasses copy their children.
    /// </summary>
    protected Drawing(Drawing other)
        : base(other)
    {
        DrawingElement = other.DrawingElement;
        _type = other._type;
        RelatedParts = other.RelatedParts;
    }

    protected Drawing(IReadOnlyXElement drawingElement, DrawingType type, Dictionary<string, ModelRelationship> relatedParts)
    {
        // The constructor only accepts a w:drawing element, so every later edit and ToXElementCore
        // can assume that root.
        Assert.That(drawingElement.Name == XNames.W.drawing, $"{nameof(drawingElement)}.{nameof(drawingElement.Name)} == {nameof(XNames.W)}.{nameof(XNames.W.drawing)}");

        DrawingElement = drawingElement;
        _type = type;
        RelatedParts = relatedParts;
    }
    /// <summary>
    /// Sets the alpha modulation amount on every image in the drawing.
    /// </summary>
    /// <param name="alpha">The desired alpha transparency value.</param>
    public Drawing SetAlpha(int alpha)
    {
        var clonedDrawing = DrawingElement.Clone();
        foreach (var blip in clonedDrawing.Descendants(XNames.A.blip))
        {
            // The value is written as an invariant-culture integer with no range check; for
            // example, 50000 becomes amt="50000" on every a:blip found.
            var blipAlphaModFixAttribute = new XAttribute("amt", alpha.ToString(System.Globalization.CultureInfo.InvariantCulture));
            var blipAlphaModFixElement = new XElement(XNames.A.alphaModFix, blipAlphaModFixAttribute);
            blip.InsertOrReplaceInWmlOrder(blipAlphaModFixElement);
        }
        return WithDrawing(clonedDrawing);
    }

    public Drawing SetBackgroundShading(Color fillColour, float? alpha = null)
    {
        var clonedDrawing = DrawingElement.Clone();
        foreach (var shapeProperties in FindShapeProperties(clonedDrawing))
        {
            SetShapeBackgroundFill(shapeProperties, fillColour, alpha);
        }
        return WithDrawing(clonedDrawing);
    }

    public Drawing SetBorder(Color fillColour, int? weight = null)
    {
        var clonedDrawing = DrawingElement.Clone();
        foreach (var shapeProperties in FindShapeProperties(clonedDrawing))
        {
            SetShapeBorder(shapeProperties, fillColour, weight);
        }
        return WithDrawing(clonedDrawing);
    }

    public Drawing FilterExtensions(Predicate<IReadOnlyXElement> filter)
    {
        var clonedDrawing = DrawingElement.Clone();
        // The predicate selects the a:ext elements to drop, not the ones to keep; every descendant
        // for which it returns true is removed.
        clonedDrawing.Descendants(XNames.A.ext).Where(filter.Invoke).Remove();

        return WithDrawing(clonedDrawing);
    }

    private static IEnumerable<XElement> FindShapeProperties(XElement clonedDrawing)
    {
        // Descendants is copied to a list first because callers add spPr elements and edit them
        // while this sequence is still being walked. Only pic:pic and wps:wsp elements yield, and
        // each gets its spPr created if absent.
        foreach (var element in clonedDrawing.Descendants().ToList())
            if (element.Name == XNames.PIC.pic)
                yield return element.GetOrCreateElementInWmlOrder(XNames.PIC.spPr, XNames.PIC.CT_Picture);
            else if (element.Name == XNames.WPS.wsp)
                yield return element.GetOrCreateElementInWmlOrder(XNames.WPS.spPr, XNames.WPS.CT_WordprocessingShape);
    }

    private static void SetShapeBackgroundFill(XElement clonedDrawing, Color fillColour, float? alpha = null)
    {
        // Pictures are not affected by setting the background fill, only the alpha.
        if (clonedDrawing.Element(XNames.A.blipFill) is not null)
            return;
        
        // From the DrawingML scheme, each effect style must have exactly one of:
        clonedDrawing.Elements().Where(e => e.Name.IsAnyOf(
            XNames.A.noFill,
            XNames.A.gradFill, 
            XNames.A.pattFill,
            XNames.A.grpFill)).Remove();
        
        // Any other fill choice has already been removed, so this leaves a single solidFill. Its
        // children are then cleared so that exactly one colour element remains after the Add
        // below.
        var solidFillElement = clonedDrawing.GetOrCreateElementInWmlOrder(XNames.A.solidFill, XNames.A.CT_ShapeProperties);
        solidFillElement.Elements().Remove();

        // Drops the first character of the string ToHexRgb returns before it becomes the val
        // attribute.
        var fillRgb = fillColour.ToHexRgb().Substring(1);
        var srgbFillElement = new XElement(XNames.A.srgbClr, new XAttribute("val", fillRgb));
        solidFillElement.Add(srgbFillElement);
        
        if (alpha is not null)
        {
            // The fraction is scaled and truncated toward zero. For example, alpha 0.5 gives 50
            // and val="50%", and 0.257 gives 25.7 and then 25.
            var alphaPercent = (int)(alpha * 100);
            srgbFillElement.Add(new XElement(XNames.A.alpha, new XAttribute("val", alphaPercent.ToString(CultureInfo.InvariantCulture) + "%")));
        }
    }

    private static void SetShapeBorder(XElement clonedDrawing, Color fillColour, int? weight = null)
    {
        var lineStyleElement = clonedDrawing.GetOrCreateElementInWmlOrder(XNames.A.ln, XNames.A.CT_ShapeProperties);

        (XAttribute weightAttribute, var weightCreated) = lineStyleElement.GetOrCreateAttribute("w");
        // An explicit weight always overwrites w. Without one, an existing w is left alone and
        // only a newly created attribute gets the default.
        if (weight is not null)
        {
            weightAttribute.SetValue(weight.Value.ToString(CultureInfo.InvariantCulture));
        }
        else if (weightCreated)
        {
            // Set a default width of 1pt. Expressed as an ST_LineWidth, specified in English Metric Units (EMUs), 914400 EMUs per inch and ultimately defined using a 32-bit two's compliment integer
            weightAttribute.SetValue("12700");
        }
        
        // From the DrawingML scheme, each effect style must have exactly one of:
        lineStyleElement.Elements().Where(e => e.Name.IsAnyOf(
            XNames.A.noFill,
            XNames.A.solidFill,
            XNames.A.gradFill,
            XNames.A.pattFill)).Remove();
        
        var fillRgb = fillColour.ToHexRgb().Substring(1);
        var fillElement = new XElement(XNames.A.solidFill, new XElement(XNames.A.srgbClr, new XAttribute("val", fillRgb)));
        // AddFirst places the new solidFill ahead of any remaining children of a:ln, such as dash
        // or join settings.
        lineStyleElement.AddFirst(fillElement);
    }

    protected XElement ToXElementCore(IModelPartContext? part)
    {
        var drawingElement = DrawingElement.Clone();
        // With no part context, the relationship ids in the cloned element are left as they are.
        if (part is not null) 
            part.RewriteRelationshipIds(drawingElement, RelatedParts);
        return drawingElement;
    }
}

/// <summary>
/// A drawing placed inside a run. It also carries run formatting, a redline-hidden flag and run
/// ids, which are written onto the enclosing w:r.
/// </summary>
internal sealed class RunDrawingCore : Drawing, IStyledRunContent, IRedlineHiddenAnnotation, IRunProvenance
{
    /// <summary>
    /// Starts with empty properties, so Style.IsEmpty lets ToXElement skip the style element for
    /// unstyled drawings.
    /// </summary>
    private Style<RunProperties> _style = new() { Properties = RunProperties.Empty };

    public RunDrawingCore(IReadOnlyXElement drawingElement, DrawingType type, Dictionary<string, ModelRelationship> relatedParts)
        : base(drawingElement, type, relatedParts)
    {
    }

    /// <summary>
    /// Style, RedlineHidden and RunIds are copied by reference onto the new instance.
    /// </summary>
    private RunDrawingCore(RunDrawingCore other)
        : base(other.DrawingElement, other.Type, other.RelatedParts)
    {
        Style = other.Style;
        RedlineHidden = other.RedlineHidden;
        RunIds = other.RunIds;
    }

    /// <summary>
    /// The object initializer replaces the DrawingElement taken from this instance, so the copy
    /// keeps everything except the drawing XML.
    /// </summary>
    protected override Drawing WithDrawing(IReadOnlyXElement newDrawing) => new RunDrawingCore(this) { DrawingElement = newDrawing };

    public Style<RunProperties> Style
    {
        get => _style;
        set => _style = value;
    }

    public IStyledRunContent SetStyle(Style<RunProperties>? style)
    {
        // A null style resets to the same empty style used at construction rather than storing
        // null.
        Style = style ?? new Style<RunProperties> { Properties = RunProperties.Empty };
        return this;
    }

    public bool RedlineHidden { get; set; }

    /// <summary>
    /// Defaults to an empty array so that RunProvenance.Write is never given null by default.
    /// </summary>
    public IReadOnlyList<string> RunIds { get; set; } = Array.Empty<string>();

    public override DocxContent Clone() => new RunDrawingCore(this);
    /// <summary>
    /// This class holds no child content of its own here, so this returns the same full copy as
    /// Clone.
    /// </summary>
    public override DocxContentContainer CloneWithoutChildren() => new RunDrawingCore(this);

    public override IEnumerable<XElement> ToXElement(IModelPartContext? part)
    {
        var drawingRunElement = new XElement(XNames.W.r);
        
        // The style element is added before the drawing so that it comes first inside the run.
        if (!Style.IsEmpty)
            drawingRunElement.Add(Style.ToXElement());
        
        // The DR.hiddenText attribute is set on the w:r itself, not on the drawing, and only when
        // the flag is true.
        if (RedlineHidden)
            drawingRunElement.Add(new XAttribute(DR.hiddenText, "1"));

        RunProvenance.Write(drawingRunElement, RunIds);

        drawingRunElement.Add(ToXElementCore(part));

        // The finished run is passed through Wrap with the current Revision before it is yielded
        // as the single output element.
        yield return drawingRunElement.Wrap(Revision);
    }
}

/// <summary>
/// A drawing at block level. It has no run formatting, so it emits only the drawing element.
/// </summary>
internal sealed class BlockDrawingCore : Drawing
{
    public BlockDrawingCore(IReadOnlyXElement drawingElement, DrawingType type, Dictionary<string, ModelRelationship> relatedParts)
        : base(drawingElement, type, relatedParts)
    {
    }

    private BlockDrawingCore(BlockDrawingCore other)
        : base(other.DrawingElement, other.Type, other.RelatedParts)
    {
    }
    
    protected override Drawing WithDrawing(IReadOnlyXElement newDrawing) => new BlockDrawingCore(this) { DrawingElement = newDrawing };

    public override DocxContent Clone() => new BlockDrawingCore(this);
    public override DocxContentContainer CloneWithoutChildren() => new BlockDrawingCore(this);

    public override IEnumerable<XElement> ToXElement(IModelPartContext? part)
    {
        // Unlike the run form, the element is yielded as built, with no w:r wrapper and no Wrap
        // call with Revision.
        yield return ToXElementCore(part);
    }
}
