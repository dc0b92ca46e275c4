/*
 * Pairs a paragraph or run property container with an optional tracked change that records the
 * previous properties. The With and Without methods return record copies in which only the
 * container has been replaced, leaving the revision as it was. ToXElement writes the current
 * properties, then appends the revision element wrapping the previous properties.
 */
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Styles.Properties;
using Lornetec.Docx.Model.Styles.PropertyContainers;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;


namespace Lornetec.Docx.Model.Styles;

public record Style<T>
    where T : StylePropertyContainer
{
    /// <summary>
    /// Parsed from &lt;rPr&gt; or &lt;pPr&gt; inside &lt;Style&gt;
    /// </summary>
    public required T Properties { get; init; }

    public StyleRevision<T>? Revision { get; init; }


    /// <summary>
    /// The cast assumes the container returns its own runtime type; if it returned another, an
    /// InvalidCastException would follow.
    /// </summary>
    public Style<T> WithProperty<TU>(TU property)
        where TU : StyleProperty =>
        this with { Properties = (T)Properties.WithProperty(property) };


    public Style<T> WithProperties<TU>(IEnumerable<TU> properties)
        where TU : StyleProperty =>
        this with { Properties = (T)Properties.WithProperties(properties) };


    public Style<T> WithoutProperty<TU>()
        where TU : StyleProperty =>
        this with { Properties = (T)Properties.WithoutProperty<TU>() };


    /// <summary>
    /// Edits only the recorded previous properties; with no revision the same instance is returned.
    /// </summary>
    public Style<T> WithoutPreviousProperty<TU>()
        where TU : StyleProperty =>
        Revision != null
            ? this with
            {
                Revision = Revision with { PreviousProperties = (T)Revision.PreviousProperties.WithoutProperty<TU>() }
            }
            : this;


    /// <summary>
    /// The revision element is appended inside the properties element, holding the previous
    /// properties as its single child.
    /// </summary>
    public XElement ToXElement(Guid? revisionId = null)
    {
        var xElement = Properties.ToXElement();
        if (Revision == null)
            return xElement;

        var revEl =
            Revision.Revision.ToXElement(
                Revision.PreviousProperties.ToXElement().ToEnumerable(),
                revisionId);

        xElement.Add(revEl);

        return xElement;
    }


    /// <summary>
    /// A style with empty properties but a revision still counts as non-empty, since the change
    /// must be kept.
    /// </summary>
    public bool IsEmpty =>
        Properties.IsEmpty && Revision == null;
}


public record StyleRevision<T>
    where T : StylePropertyContainer
{
    /// <summary>
    /// Contains a &lt;w:rPrChange&gt; or a &lt;w:pPrChange&gt; &lt;Style&gt; &lt;w:Revision&gt; element (Ecma376 17.13.2)
    /// </summary>
    public required Revision Revision { get; init; }

    /// <summary>
    /// Contains a &lt;w:rPr&gt; or a &lt;w:pPr&gt; &lt;Style&gt; &lt;w:Revision&gt; element  (Ecma376 17.13.2)
    /// </summary>
    public required T PreviousProperties { get; init; }
}
