using Lornetec.Docx.Schema;
using Lornetec.Docx.Model.Styles.Properties;
using Lornetec.Xml;
using System.Diagnostics.CodeAnalysis;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Collections;
using System.Runtime.CompilerServices;

namespace Lornetec.Docx.Model.Styles.PropertyContainers;

/// <summary>
///     Represents the advanced property <c>w:sdtPr</c>
/// </summary>
/// <remarks>
///     It is still read-only because it __negligibly__ effects the layout and style of the text.
/// </remarks>
public sealed record SdtProperties : StylePropertyContainer<SdtProperties>
{
    /// <summary>
    ///     Creates a new instance of <see cref="SdtProperties"/>
    /// </summary>
    /// <param name="properties">
    ///     All content control properties.
    /// </param>
    public SdtProperties(IEnumerable<StyleProperty> properties) : base(s_ordering, properties)
    { }

    /// <summary>
    /// Copy constructor for with-expressions; RunProperties and Type are init-only, so they have to
    /// be copied here explicitly.
    /// </summary>
    private SdtProperties(SdtProperties original) : base(original)
    {
        RunProperties = original.RunProperties;
        Type = original.Type;
    }

    /// <inheritdoc/>
    protected override Type EqualityContract => typeof(SdtProperties);

    /// <summary>
    ///     <c>w:rPr</c>
    /// </summary>
    public RunProperties? RunProperties { get; init; }

    /// <summary>
    ///    <c>ISdtType</c>
    /// </summary>
    public ISdtType? Type { get; init; }


    /// <summary>
    ///     Experimental API
    /// </summary>
    public static SdtProperties Empty =>
        new(new List<StyleProperty>());

    /// <inheritdoc/>
    public override bool IsEmpty =>
        !this.Any();


    /// <summary>
    /// Canonical order of the property children of w:sdtPr.
    /// </summary>
    private static readonly Ordering s_ordering = new()
    {
        typeof(SdtAlias),
        typeof(SdtTag),
        typeof(SdtId),
        typeof(SdtLock),
        typeof(SdtPlaceholder),
        typeof(SdtTemporary),
        typeof(SdtShowingPlaceholder),
        typeof(SdtDataBinding),
        typeof(SdtLabel),
        typeof(SdtTabIndex),
    };

    /// <summary>
    /// Children are written as w:rPr first, then the ordered properties, then the type element.
    /// Null parts are skipped by XElement.
    /// </summary>
    public override XElement ToXElement() =>
        new(
            XNames.W.sdtPr,
            RunProperties?.ToXElement(),
            this.Select(e => e.ToXElement()).ToArray(),
            Type?.ToXElement()
        );
}

public sealed record SdtEndProperties
{
    /// <summary>
    /// The list is stored as given; a null list would make IsEmpty and ToXElement throw.
    /// </summary>
    public SdtEndProperties(ImmutableList<RunProperties> RunProperties)
    {
        this.RunProperties = RunProperties;
    }

    public ImmutableList<RunProperties> RunProperties { get; init; }

    public static SdtEndProperties Empty => new(ImmutableList<RunProperties>.Empty);

    public bool IsEmpty => !RunProperties.Any();

    /// <summary>
    /// Each entry becomes its own w:rPr child, in list order.
    /// </summary>
    public XElement ToXElement() => new(
        XNames.W.sdtEndPr,
        RunProperties.Select(r => r.ToXElement()).ToArray()
    );

    public void Deconstruct(out ImmutableList<RunProperties> RunProperties)
    {
        RunProperties = this.RunProperties;
    }
};
