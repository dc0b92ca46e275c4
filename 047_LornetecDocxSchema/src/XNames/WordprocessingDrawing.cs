/*
 * Provides atomized XName constants for the wordprocessing-drawing namespace, so callers can build
 * and match elements and attributes without repeating the namespace string. It also provides
 * ComplexTypeReference constants that name the schema types of that namespace. Every name here is
 * bound to the namespace, including attribute-like ones such as distT or relativeHeight. The type
 * references are the kind of value OrderByWmlOrdering takes to look up a type's ordered children
 * in DocxSchemaSet. All members are static readonly and are built once by the type initializer.
 */
using Lornetec.Xml;

namespace Lornetec.Docx.Schema.XNames;

// ReSharper disable InconsistentNaming
#pragma warning disable SYSLIB1054
public static class WP
{
    #region Defined names

    /// <summary>
    /// Static field initializers run in textual order, so this field must stay above every name
    /// built from it. If it were moved below them, it would still be null when they are
    /// initialized, and the type initializer would throw.
    /// </summary>
    static readonly XNamespace nsWordprocessingDrawing =
        "http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing";
    /// <summary>
    /// Names are kept alphabetical by local name, so a new one goes where its local name sorts
    /// rather than where its field name would.
    /// </summary>
    public static readonly XName align = nsWordprocessingDrawing + nameof(align);
    public static readonly XName allowOverlap = nsWordprocessingDrawing + nameof(allowOverlap);
    public static readonly XName anchor = nsWordprocessingDrawing + nameof(anchor);
    /// <summary>
    /// The field name differs from the local name. Because a literal is used instead of nameof,
    /// this creates the local name b, not Bottom. Left, Right and Top below follow the same pattern
    /// with l, r and t.
    /// </summary>
    public static readonly XName Bottom = nsWordprocessingDrawing + "b";
    public static readonly XName behindDoc = nsWordprocessingDrawing + nameof(behindDoc);
    public static readonly XName bg = nsWordprocessingDrawing + nameof(bg);
    public static readonly XName bodyPr = nsWordprocessingDrawing + nameof(bodyPr);
    public static readonly XName bwMode = nsWordprocessingDrawing + nameof(bwMode);
    public static readonly XName cNvCnPr = nsWordprocessingDrawing + nameof(cNvCnPr);
    public static readonly XName cNvContentPartPr = nsWordprocessingDrawing + nameof(cNvContentPartPr);
    public static readonly XName cNvFrPr = nsWordprocessingDrawing + nameof(cNvFrPr);
    public static readonly XName cNvGraphicFramePr = nsWordprocessingDrawing + nameof(cNvGraphicFramePr);
    public static readonly XName cNvGrpSpPr = nsWordprocessingDrawing + nameof(cNvGrpSpPr);
    public static readonly XName cNvPr = nsWordprocessingDrawing + nameof(cNvPr);
    public static readonly XName cNvSpPr = nsWordprocessingDrawing + nameof(cNvSpPr);
    public static readonly XName contentPart = nsWordprocessingDrawing + nameof(contentPart);
    /// <summary>
    /// These dist names are namespace-qualified. An attribute written without a prefix has no
    /// namespace, so XElement.Attribute(WP.distB) does not match it.
    /// </summary>
    public static readonly XName distB = nsWordprocessingDrawing + nameof(distB);
    public static readonly XName distL = nsWordprocessingDrawing + nameof(distL);
    public static readonly XName distR = nsWordprocessingDrawing + nameof(distR);
    public static readonly XName distT = nsWordprocessingDrawing + nameof(distT);
    public static readonly XName docPr = nsWordprocessingDrawing + nameof(docPr);
    public static readonly XName edited = nsWordprocessingDrawing + nameof(edited);
    public static readonly XName effectExtent = nsWordprocessingDrawing + nameof(effectExtent);
    public static readonly XName extLst = nsWordprocessingDrawing + nameof(extLst);
    public static readonly XName extent = nsWordprocessingDrawing + nameof(extent);
    public static readonly XName graphicFrame = nsWordprocessingDrawing + nameof(graphicFrame);
    public static readonly XName grpSp = nsWordprocessingDrawing + nameof(grpSp);
    public static readonly XName grpSpPr = nsWordprocessingDrawing + nameof(grpSpPr);
    public static readonly XName hidden = nsWordprocessingDrawing + nameof(hidden);
    /// <summary>
    /// WP.id is in this namespace and is distinct from XML.id, which is xml:id. XName equality
    /// compares both namespace and local name, so the two never match each other.
    /// </summary>
    public static readonly XName id = nsWordprocessingDrawing + nameof(id);
    public static readonly XName inline = nsWordprocessingDrawing + nameof(inline);
    public static readonly XName Left = nsWordprocessingDrawing + "l";
    public static readonly XName layoutInCell = nsWordprocessingDrawing + nameof(layoutInCell);
    public static readonly XName lineTo = nsWordprocessingDrawing + nameof(lineTo);
    public static readonly XName linkedTxbx = nsWordprocessingDrawing + nameof(linkedTxbx);
    public static readonly XName locked = nsWordprocessingDrawing + nameof(locked);
    public static readonly XName normalEastAsianFlow = nsWordprocessingDrawing + nameof(normalEastAsianFlow);
    public static readonly XName nvContentPartPr = nsWordprocessingDrawing + nameof(nvContentPartPr);
    public static readonly XName posOffset = nsWordprocessingDrawing + nameof(posOffset);
    public static readonly XName positionH = nsWordprocessingDrawing + nameof(positionH);
    public static readonly XName positionV = nsWordprocessingDrawing + nameof(positionV);
    public static readonly XName Right = nsWordprocessingDrawing + "r";
    public static readonly XName relativeFrom = nsWordprocessingDrawing + nameof(relativeFrom);
    public static readonly XName relativeHeight = nsWordprocessingDrawing + nameof(relativeHeight);
    public static readonly XName seq = nsWordprocessingDrawing + nameof(seq);
    public static readonly XName simplePos = nsWordprocessingDrawing + nameof(simplePos);
    public static readonly XName spPr = nsWordprocessingDrawing + nameof(spPr);
    public static readonly XName start = nsWordprocessingDrawing + nameof(start);
    public static readonly XName style = nsWordprocessingDrawing + nameof(style);
    public static readonly XName Top = nsWordprocessingDrawing + "t";
    public static readonly XName txbx = nsWordprocessingDrawing + nameof(txbx);
    public static readonly XName txbxContent = nsWordprocessingDrawing + nameof(txbxContent);
    public static readonly XName wgp = nsWordprocessingDrawing + nameof(wgp);
    public static readonly XName whole = nsWordprocessingDrawing + nameof(whole);
    public static readonly XName wpc = nsWordprocessingDrawing + nameof(wpc);
    public static readonly XName wrapNone = nsWordprocessingDrawing + nameof(wrapNone);
    public static readonly XName wrapPolygon = nsWordprocessingDrawing + nameof(wrapPolygon);
    public static readonly XName wrapSquare = nsWordprocessingDrawing + nameof(wrapSquare);
    public static readonly XName wrapText = nsWordprocessingDrawing + nameof(wrapText);
    public static readonly XName wrapThrough = nsWordprocessingDrawing + nameof(wrapThrough);
    public static readonly XName wrapTight = nsWordprocessingDrawing + nameof(wrapTight);
    public static readonly XName wrapTopAndBottom = nsWordprocessingDrawing + nameof(wrapTopAndBottom);
    public static readonly XName wsp = nsWordprocessingDrawing + nameof(wsp);
    public static readonly XName xfrm = nsWordprocessingDrawing + nameof(xfrm);

    #endregion

    #region Defined types

    /// <summary>
    /// These name schema complex types rather than elements. Passing one, such as CT_Anchor, to
    /// OrderByWmlOrdering asks DocxSchemaSet for that type's ordered children and sorts element
    /// names by their index. That call throws if any child lacks a unique order. Each value is
    /// built from an XName through an implicit conversion to ComplexTypeReference.
    /// </summary>
    public static readonly ComplexTypeReference CT_EffectExtent = nsWordprocessingDrawing + nameof(CT_EffectExtent);
    public static readonly ComplexTypeReference CT_Inline = nsWordprocessingDrawing + nameof(CT_Inline);
    public static readonly ComplexTypeReference CT_WrapPath = nsWordprocessingDrawing + nameof(CT_WrapPath);
    public static readonly ComplexTypeReference CT_WrapNone = nsWordprocessingDrawing + nameof(CT_WrapNone);
    public static readonly ComplexTypeReference CT_WrapSquare = nsWordprocessingDrawing + nameof(CT_WrapSquare);
    public static readonly ComplexTypeReference CT_WrapTight = nsWordprocessingDrawing + nameof(CT_WrapTight);
    public static readonly ComplexTypeReference CT_WrapThrough = nsWordprocessingDrawing + nameof(CT_WrapThrough);
    public static readonly ComplexTypeReference CT_WrapTopBottom = nsWordprocessingDrawing + nameof(CT_WrapTopBottom);
    public static readonly ComplexTypeReference CT_PosH = nsWordprocessingDrawing + nameof(CT_PosH);
    public static readonly ComplexTypeReference CT_PosV = nsWordprocessingDrawing + nameof(CT_PosV);
    public static readonly ComplexTypeReference CT_Anchor = nsWordprocessingDrawing + nameof(CT_Anchor);
    public static readonly ComplexTypeReference CT_TxbxContent = nsWordprocessingDrawing + nameof(CT_TxbxContent);
    public static readonly ComplexTypeReference CT_TextboxInfo = nsWordprocessingDrawing + nameof(CT_TextboxInfo);
    /// <summary>
    /// The value is still the namespace plus the field's own name via nameof, so renaming the field
    /// changes the referenced type.
    /// </summary>
    public static readonly ComplexTypeReference CT_LinkedTextboxInformation =
        nsWordprocessingDrawing + nameof(CT_LinkedTextboxInformation);
    public static readonly ComplexTypeReference CT_WordprocessingShape =
        nsWordprocessingDrawing + nameof(CT_WordprocessingShape);
    /// <summary>
    /// This shares its local name with WPG.CT_GraphicFrame, but the namespaces differ, so the two
    /// refer to different types.
    /// </summary>
    public static readonly ComplexTypeReference CT_GraphicFrame = nsWordprocessingDrawing + nameof(CT_GraphicFrame);
    public static readonly ComplexTypeReference CT_WordprocessingContentPartNonVisual =
        nsWordprocessingDrawing + nameof(CT_WordprocessingContentPartNonVisual);
    public static readonly ComplexTypeReference CT_WordprocessingContentPart =
        nsWordprocessingDrawing + nameof(CT_WordprocessingContentPart);
    public static readonly ComplexTypeReference CT_WordprocessingGroup =
        nsWordprocessingDrawing + nameof(CT_WordprocessingGroup);
    public static readonly ComplexTypeReference CT_WordprocessingCanvas =
        nsWordprocessingDrawing + nameof(CT_WordprocessingCanvas);

    #endregion
}
