using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

/// <summary>
/// Represents the presence of a toggle-format property for a given <see cref="StrictStyle"/> of the <see cref="IStyleProperty"/> if it
/// exists there.
/// </summary>
public abstract record ToggleProperty : StyleProperty
{
    /// <summary>
    /// Equality for this level of the hierarchy is tied to ToggleProperty itself, so records
    /// compare as ToggleProperty unless a derived record supplies its own contract.
    /// </summary>
    protected override Type EqualityContract => typeof(ToggleProperty);

    public bool IsActive { get; init; }

    protected ToggleProperty(XName XName, bool IsActive) : base(XName)
    {
        this.IsActive = IsActive;
    }

    public override XElement ToXElement()
    {
        // A true value writes the bare element, because an on/off element with no val means on.
        // Only false writes an explicit val, since an absent element would mean "not set" rather
        // than "off".
        return new XElement(XName, IsActive ? null : XNames.W.val.ToStOnOff(IsActive));
    }

    /// <summary>
    /// Toggle properties stack by flipping, not by replacing. The cast expects the other property
    /// to be a ToggleProperty and throws InvalidCastException for any other kind.
    /// </summary>
    internal override StyleProperty Merge(StyleProperty other) => Toggle((ToggleProperty)other);

    /// <summary>
    /// XOR of the two states gives these results: on over on is off (true ^ true = false), on over
    /// off is on, and off over anything keeps the earlier state. Because the result is built with
    /// `with`, the concrete type and XName of this instance carry through.
    /// </summary>
    private ToggleProperty Toggle(ToggleProperty other) => this with
    {
        IsActive = IsActive ^ other.IsActive
    };

    /// <summary>
    /// This allows positional patterns such as `(name, active)` to read both the element name and
    /// the state.
    /// </summary>
    public void Deconstruct(out XName XName, out bool IsActive)
    {
        XName = this.XName;
        IsActive = this.IsActive;
    }
}

public sealed partial record Bold : ToggleProperty
{
    /// <summary>
    /// Builds the property for XNames.W.b.
    /// </summary>
    public Bold(bool IsActive)
        : base(XNames.W.b, IsActive)
    {
    }

    /// <summary>
    /// The on/off state comes from the element's val as read by CtOnOffToBool. The constructed
    /// value takes the element name from its own declaration, not from the element passed in.
    /// </summary>
    public static Bold From(IReadOnlyXElement element) => new Bold(element.CtOnOffToBool().Value);

    public void Deconstruct(out bool IsActive)
    {
        IsActive = this.IsActive;
    }
}

public sealed partial record BoldComplexScript : ToggleProperty
{
    /// <summary>
    /// Builds the property for XNames.W.bCs.
    /// </summary>
    public BoldComplexScript(bool IsActive)
        : base(XNames.W.bCs, IsActive)
    {
    }

    public static BoldComplexScript From(IReadOnlyXElement element) =>
        new BoldComplexScript(element.CtOnOffToBool().Value);

    public void Deconstruct(out bool IsActive)
    {
        IsActive = this.IsActive;
    }
}

public sealed partial record Caps : ToggleProperty
{
    /// <summary>
    /// Builds the property for XNames.W.caps.
    /// </summary>
    public Caps(bool IsActive)
        : base(XNames.W.caps, IsActive)
    {
    }

    public static Caps From(IReadOnlyXElement element) => new Caps(element.CtOnOffToBool().Value);

    public void Deconstruct(out bool IsActive)
    {
        IsActive = this.IsActive;
    }
}

public sealed partial record Emboss : ToggleProperty
{
    /// <summary>
    /// Builds the property for XNames.W.emboss.
    /// </summary>
    public Emboss(bool IsActive)
        : base(XNames.W.emboss, IsActive)
    {
    }

    public static Emboss From(IReadOnlyXElement element) => new Emboss(element.CtOnOffToBool().Value);

    public void Deconstruct(out bool IsActive)
    {
        IsActive = this.IsActive;
    }
}

public sealed partial record Italic : ToggleProperty
{
    /// <summary>
    /// Builds the property for XNames.W.i.
    /// </summary>
    public Italic(bool IsActive)
        : base(XNames.W.i, IsActive)
    {
    }

    public static Italic From(IReadOnlyXElement element) => new Italic(element.CtOnOffToBool().Value);

    public void Deconstruct(out bool IsActive)
    {
        IsActive = this.IsActive;
    }
}

public sealed partial record ItalicComplexScript : ToggleProperty
{
    /// <summary>
    /// Builds the property for XNames.W.iCs.
    /// </summary>
    public ItalicComplexScript(bool IsActive)
        : base(XNames.W.iCs, IsActive)
    {
    }

    public static ItalicComplexScript From(IReadOnlyXElement element) =>
        new ItalicComplexScript(element.CtOnOffToBool().Value);

    public void Deconstruct(out bool IsActive)
    {
        IsActive = this.IsActive;
    }
}

public sealed partial record Imprint : ToggleProperty
{
    /// <summary>
    /// Builds the property for XNames.W.imprint.
    /// </summary>
    public Imprint(bool IsActive)
        : base(XNames.W.imprint, IsActive)
    {
    }

    public static Imprint From(IReadOnlyXElement element) => new Imprint(element.CtOnOffToBool().Value);

    public void Deconstruct(out bool IsActive)
    {
        IsActive = this.IsActive;
    }
}

public sealed partial record Outline : ToggleProperty
{
    /// <summary>
    /// Builds the property for XNames.W.outline.
    /// </summary>
    public Outline(bool IsActive)
        : base(XNames.W.outline, IsActive)
    {
    }

    public static Outline From(IReadOnlyXElement element) => new Outline(element.CtOnOffToBool().Value);

    public void Deconstruct(out bool IsActive)
    {
        IsActive = this.IsActive;
    }
}

public sealed partial record Shadow : ToggleProperty
{
    /// <summary>
    /// Builds the property for XNames.W.shadow.
    /// </summary>
    public Shadow(bool IsActive)
        : base(XNames.W.shadow, IsActive)
    {
    }

    public static Shadow From(IReadOnlyXElement element) => new Shadow(element.CtOnOffToBool().Value);

    public void Deconstruct(out bool IsActive)
    {
        IsActive = this.IsActive;
    }
}

public sealed partial record SmallCaps : ToggleProperty
{
    /// <summary>
    /// Builds the property for XNames.W.smallCaps.
    /// </summary>
    public SmallCaps(bool IsActive)
        : base(XNames.W.smallCaps, IsActive)
    {
    }

    public static SmallCaps From(IReadOnlyXElement element) => new SmallCaps(element.CtOnOffToBool().Value);

    public void Deconstruct(out bool IsActive)
    {
        IsActive = this.IsActive;
    }
}

public sealed partial record Strike : ToggleProperty
{
    /// <summary>
    /// Builds the property for XNames.W.strike.
    /// </summary>
    public Strike(bool IsActive)
        : base(XNames.W.strike, IsActive)
    {
    }

    public static Strike From(IReadOnlyXElement element) => new Strike(element.CtOnOffToBool().Value);

    public void Deconstruct(out bool IsActive)
    {
        IsActive = this.IsActive;
    }
}

/// <summary>
/// Represents the presence of a replacement property for a given <see cref="StrictStyle"/> of the <see
/// cref="IStyleProperty"/> if it exists there.
/// </summary>
public sealed partial record NumSpacing : W14StringReplacementProperty
{
    /// <summary>
    /// Builds the property for XNames.W14.numSpacing.
    /// </summary>
    public NumSpacing(string Value)
        : base(XNames.W14.numSpacing, Value)
    {
    }

    protected override Type EqualityContract => typeof(NumSpacing);

    /// <summary>
    /// The w14:val attribute must be present. AssertNotNull rejects an element without it before
    /// construction. The string is stored as-is and replaces any earlier value when styles stack.
    /// </summary>
    public static NumSpacing From(IReadOnlyXElement element) =>
        new NumSpacing(element.Attribute(XNames.W14.val).AssertNotNull().Value);

    /// <summary>
    /// Records need a copy constructor for `with` expressions. Keeping it private lets only the
    /// record's own members clone it.
    /// </summary>
    private NumSpacing(NumSpacing original) : base(original)
    {
    }

    public void Deconstruct(out string Value)
    {
        Value = this.Value;
    }
}

/// <summary>
/// Represents the presence of a replacement property for a given <see cref="StrictStyle"/> of the <see
/// cref="IStyleProperty"/> if it exists there.
/// </summary>
public sealed partial record StylisticSets : LazyHack
{
    /// <summary>
    /// Builds the property for XNames.W14.stylisticSets.
    /// </summary>
    public StylisticSets(IReadOnlyXElement Element)
        : base(XNames.W14.stylisticSets, Element)
    {
    }

    protected override Type EqualityContract => typeof(StylisticSets);

    /// <summary>
    /// The element is kept whole rather than parsed into fields, so the stacked result is whichever
    /// element applies last.
    /// </summary>
    public static StylisticSets From(IReadOnlyXElement element) => new StylisticSets(element);

    private StylisticSets(StylisticSets original) : base(original)
    {
    }

    /// <summary>
    /// This exposes the stored element for positional patterns.
    /// </summary>
    public void Deconstruct(out IReadOnlyXElement Element)
    {
        Element = this.Element;
    }
}

/// <summary>
/// Represents the presence of a replacement property for a given <see cref="StrictStyle"/> of the <see
/// cref="IStyleProperty"/> if it exists there.
/// </summary>
public sealed partial record Glow : LazyHack
{
    /// <summary>
    /// Builds the property for XNames.W14.glow.
    /// </summary>
    public Glow(IReadOnlyXElement Element)
        : base(XNames.W14.glow, Element)
    {
    }

    protected override Type EqualityContract => typeof(Glow);

    public static Glow From(IReadOnlyXElement element) => new Glow(element);

    private Glow(Glow original) : base(original)
    {
    }

    public void Deconstruct(out IReadOnlyXElement Element)
    {
        Element = this.Element;
    }
}

/// <summary>
/// Represents the presence of a replacement property for a given <see cref="StrictStyle"/> of the <see
/// cref="IStyleProperty"/> if it exists there.
/// </summary>
public sealed partial record Reflection : LazyHack
{
    /// <summary>
    /// Builds the property for XNames.W14.reflection.
    /// </summary>
    public Reflection(IReadOnlyXElement Element)
        : base(XNames.W14.reflection, Element)
    {
    }

    protected override Type EqualityContract => typeof(Reflection);

    public static Reflection From(IReadOnlyXElement element) => new Reflection(element);

    private Reflection(Reflection original) : base(original)
    {
    }

    public void Deconstruct(out IReadOnlyXElement Element)
    {
        Element = this.Element;
    }
}

/// <summary>
/// Represents the presence of a replacement property for a given <see cref="StrictStyle"/> of the <see
/// cref="IStyleProperty"/> if it exists there.
/// </summary>
public sealed partial record Props3d : LazyHack
{
    /// <summary>
    /// Builds the property for XNames.W14.props3d.
    /// </summary>
    public Props3d(IReadOnlyXElement Element)
        : base(XNames.W14.props3d, Element)
    {
    }

    protected override Type EqualityContract => typeof(Props3d);

    public static Props3d From(IReadOnlyXElement element) => new Props3d(element);

    private Props3d(Props3d original) : base(original)
    {
    }

    public void Deconstruct(out IReadOnlyXElement Element)
    {
        Element = this.Element;
    }
}
