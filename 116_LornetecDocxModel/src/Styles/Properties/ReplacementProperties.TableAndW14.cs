/*
 * Defines replacement properties for table look, caption and description, and for w14 text
 * effects. Each type has a static From that reads an element and a ToXElement that writes one
 * back. Table-look flags are parsed from on/off attributes into nullable bools. Fill, 3D scene,
 * outline and shadow keep the whole source element and compare by XML content. Ligatures and
 * number form hold only the w14 val string.
 */
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

public sealed record TblLook(string? Value, bool? FirstRow, bool? LastRow, bool? FirstColumn, bool? LastColumn, bool? NoHBand, bool? NoVBand) : ReplacementProperty(XNames.W.tblLook)
{
  public static new TblLook From(IReadOnlyXElement element)
  {
    // An absent val attribute gives a null Value. Each flag attribute goes through StOnOffToBool
    // rather than being kept as raw text.
    return new TblLook(element.Attribute(XNames.W.val)?.Value, element.Attribute(XNames.W.firstRow)
      .StOnOffToBool(), element.Attribute(XNames.W.lastRow).StOnOffToBool(), element.Attribute(XNames.W.firstColumn)
      .StOnOffToBool(), element.Attribute(XNames.W.lastColumn).StOnOffToBool(), element.Attribute(XNames.W.noHBand)
      .StOnOffToBool(), element.Attribute(XNames.W.noVBand).StOnOffToBool());
  }

  public override XElement ToXElement()
  {
    // The XElement constructor skips null content, so any attribute for which ToAttributeIfNotNull
    // yields null is left out of the output.
    return new XElement(XName, XNames.W.val.ToAttributeIfNotNull(Value)!, XNames.W.firstRow.ToAttributeIfNotNull(FirstRow)!, XNames.W.lastRow.ToAttributeIfNotNull(LastRow)!, XNames.W.firstColumn.ToAttributeIfNotNull(FirstColumn)!, XNames.W.lastColumn.ToAttributeIfNotNull(LastColumn)!, XNames.W.noHBand.ToAttributeIfNotNull(NoHBand)!, XNames.W.noVBand.ToAttributeIfNotNull(NoVBand)!);
  }
}

public sealed record TblCaption(string? Value) : StringReplacementProperty(XNames.W.tblCaption, Value)
{
  public static new TblCaption From(IReadOnlyXElement element)
  {
    return new TblCaption(element.FromCtString());
  }
}

public sealed record TblDescription(string? Value) : StringReplacementProperty(XNames.W.tblDescription, Value)
{
  public static new TblDescription From(IReadOnlyXElement element)
  {
    return new TblDescription(element.FromCtString());
  }
}

/// <summary>
/// Base for properties that keep their source element unparsed. Output is built from that element,
/// not from modeled fields.
/// </summary>
public abstract record LazyHack(XName XName, IReadOnlyXElement Element) : ReplacementProperty(XName)
{
  public override XElement ToXElement()
  {
    return Element.Clone();
  }

  /// <summary>
  /// Replaces record equality so that only the XML content of Element is compared. The casts throw
  /// InvalidCastException unless the stored element is an XNode.
  /// </summary>
  public virtual bool Equals(LazyHack? other)
  {
    if (other == null)
    {
      return false;
    }

    return XNode.DeepEquals((XNode)Element, (XNode)other.Element);
  }

  public override int GetHashCode()
  {
    // The hash is taken from the element's formatted XML text.
    return Element.ToFormattedXml().GetHashCode();
  }
}

public abstract record W14StringReplacementProperty(XName XName, string? Value) : ReplacementProperty(XName)
{
  public override XElement ToXElement()
  {
    // A null Value makes the XAttribute constructor throw ArgumentNullException, so writing needs
    // a non-null value.
    return new XElement(XName, new XAttribute(XNames.W14.val, Value));
  }
}

public sealed record Ligatures(string? Value) : W14StringReplacementProperty(XNames.W14.ligatures, Value)
{
  public static new Ligatures From(IReadOnlyXElement element)
  {
    // The w14:val attribute is required here. AssertNotNull guards its absence before Value is
    // read.
    return new Ligatures(element.Attribute(XNames.W14.val).AssertNotNull().Value);
  }
}

public sealed record TextFill(IReadOnlyXElement Element) : LazyHack(XNames.W14.textFill, Element)
{
  public static TextFill From(IReadOnlyXElement element)
  {
    return new TextFill(element);
  }
}

public sealed record Scene3d(IReadOnlyXElement Element) : LazyHack(XNames.W14.scene3d, Element)
{
  public static Scene3d From(IReadOnlyXElement element)
  {
    return new Scene3d(element);
  }
}

public sealed record TextOutline(IReadOnlyXElement Element) : LazyHack(XNames.W14.textOutline, Element)
{
  public static TextOutline From(IReadOnlyXElement element)
  {
    return new TextOutline(element);
  }
}

public sealed record Shadow2010(IReadOnlyXElement Element) : LazyHack(XNames.W14.shadow, Element)
{
  public static Shadow2010 From(IReadOnlyXElement element)
  {
    return new Shadow2010(element);
  }
}

public sealed record NumForm(string? Value) : W14StringReplacementProperty(XNames.W14.numForm, Value)
{
  public static new NumForm From(IReadOnlyXElement element)
  {
    // Reads the same way as Ligatures: the w14:val attribute must be present.
    return new NumForm(element.Attribute(XNames.W14.val).AssertNotNull().Value);
  }
}
