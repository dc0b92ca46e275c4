/*
 * Restyles a math element that carries a revision by choosing the deletion or insertion text style
 * from the redline settings and merging it into the run properties inside the element's control
 * properties. The properties are turned into XML, edited there, and parsed back into a new
 * properties object that is assigned to the element.
 */
using Lornetec.Docx.Common.Settings;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Content.Math;
using Lornetec.Docx.Model.Styles.Properties;
using Lornetec.Docx.Model.Styles.PropertyContainers;
using Lornetec.Docx.Schema;
using Lornetec.Xml;
using System;
using Lornetec.Docx.Model;
namespace RedlineFormatting
{
    /// <summary>
    /// Applies the redline deletion / insertion text style to the control run properties
    /// of a math element that carries a revision.
    /// </summary>
    internal sealed class MathRevisionFormatter
{
  private readonly Lornetec.Docx.Common.Settings.RedlineSettings settings;
  public MathRevisionFormatter(Lornetec.Docx.Common.Settings.RedlineSettings settings)
  {
    this.settings = settings;
  }
  public void FormatRevision(Lornetec.Docx.Model.Content.Math.StyledMathElement element)
  {
    if ((object)element.Revision == null)
      return;
    Lornetec.Docx.Common.Settings.RedlineTextStyle style;
    Lornetec.Xml.XElement properties;
    Lornetec.Docx.Model.Styles.PropertyContainers.StylePropertyContainer runProperties;
    Lornetec.Docx.Model.Content.Revision revision = element.Revision;
    // Only delete and insert revisions are handled; any other revision kind throws.
    if (revision is Lornetec.Docx.Model.Content.Revision.Delete)
      style = settings.TextDeletion;
    else if (revision is Lornetec.Docx.Model.Content.Revision.Insert)
      style = settings.TextInsertion;
    else
      throw new System.ArgumentOutOfRangeException("element");
    // If serialising yields null, an empty element with the same name stands in, so the lookups
    // below have a parent.
    properties = element.Properties.ToXElement(null) ?? new Lornetec.Xml.XElement(
    element.Properties.Name);
    // Finds or creates ctrlPr and then its rPr child, each placed in schema order.
    Lornetec.Xml.XElement runPropertiesElement =
    properties.GetOrCreateElementInWmlOrder(
    Lornetec.Docx.Schema.XNames.M.ctrlPr, null).
    GetOrCreateElementInWmlOrder(Lornetec.Docx.Schema.XNames.W.rPr,
     null);
    // Existing run properties are parsed and the style's properties are added to them, then any
    // underline is removed from the result.
    runProperties = ((Lornetec.Docx.Model.Styles.PropertyContainers.StylePropertyContainer)Lornetec.Docx.Model.DocxModelInternals.ParseRunProperties(
    runPropertiesElement))
        .WithProperties(RunPropertyMapper.TextStyleConverter.ToRunProperties(style))
        .WithoutProperty<Lornetec.Docx.Model.Styles.Properties.Underline>();
            // The rebuilt rPr takes the old one's place inside the properties tree.
            runPropertiesElement.ReplaceWith(runProperties.ToXElement());
    // The edited tree, keeping its own name, becomes the element's new properties.
    element.Properties = new Lornetec.Docx.Model.Content.Math.MathElementProperties(
    properties, properties.
    Name);
  }
}
}
