/*
 * Models a document section's properties as two parts: an ordered set of style properties, and six
 * optional header and footer ids kept outside that set. ToXElement writes a sectPr element with
 * header references first, then footer references, then the style properties in the sOrdering
 * sequence. Equality, hashing and text output extend the base container's members so that the six
 * ids take part in each.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Lornetec.Docx.Model.Extensions;
using Lornetec.Docx.Model.Ids;
using Lornetec.Docx.Model.Runners;
using Lornetec.Docx.Model.Styles.Properties;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.PropertyContainers;

public sealed partial record SectionProperties : StylePropertyContainer<SectionProperties>
{
    /// <summary>
    /// Keeps the properties in this container's ordering.
    /// </summary>
    public SectionProperties(IEnumerable<StyleProperty> properties)
        : base(sOrdering, properties)
    {
    }

    /// <summary>
    /// Fixes the sequence in which the base set keeps these property types, and so the order of the
    /// children that follow the references in ToXElement.
    /// </summary>
    private static readonly Ordering sOrdering = new()
    {
        typeof(FootnotePr), typeof(EndnotePr), typeof(SectionType),
        typeof(Properties.PgSz), typeof(PgMar), typeof(PaperSrc), typeof(PgBorders), typeof(LnNumType),
        typeof(PgNumType), typeof(Cols), typeof(FormProt), typeof(VAlign), typeof(NoEndnote), typeof(TitlePg),
        typeof(TextDirection), typeof(Bidi), typeof(RtlGutter), typeof(DocGrid), typeof(Properties.PrinterSettings)
    };

    /// <summary>
    /// The ids live in plain fields rather than in the property set, so they are never enumerated.
    /// The record's with-expressions copy them along with the set, so the base With methods keep
    /// them.
    /// </summary>
    private readonly HeaderId? _DefaultHeaderId;
    private readonly HeaderId? _FirstHeaderId;
    private readonly HeaderId? _EvenHeaderId;
    private readonly FooterId? _DefaultFooterId;
    private readonly FooterId? _FirstFooterId;
    private readonly FooterId? _EvenFooterId;

    public HeaderId? DefaultHeaderId
    {
        get => _DefaultHeaderId;
        init => _DefaultHeaderId = value;
    }

    public HeaderId? FirstHeaderId
    {
        get => _FirstHeaderId;
        init => _FirstHeaderId = value;
    }

    public HeaderId? EvenHeaderId
    {
        get => _EvenHeaderId;
        init => _EvenHeaderId = value;
    }

    public FooterId? DefaultFooterId
    {
        get => _DefaultFooterId;
        init => _DefaultFooterId = value;
    }

    public FooterId? FirstFooterId
    {
        get => _FirstFooterId;
        init => _FirstFooterId = value;
    }

    public FooterId? EvenFooterId
    {
        get => _EvenFooterId;
        init => _EvenFooterId = value;
    }

    /// <summary>
    /// True when no style property is present; the header and footer ids are not consulted.
    /// </summary>
    public override bool IsEmpty => !this.Any();

    public override XElement ToXElement()
    {
        // Each id becomes a reference tagged Default, First or Even only when it is set, through
        // the null-conditional call. The style properties follow as one array in ordering
        // sequence.
        return new XElement(XNames.W.sectPr, [
            DefaultHeaderId?.AsHeaderReference(RunnerType.Default),
            FirstHeaderId?.AsHeaderReference(RunnerType.First),
            EvenHeaderId?.AsHeaderReference(RunnerType.Even),
            DefaultFooterId?.AsFooterReference(RunnerType.Default),
            FirstFooterId?.AsFooterReference(RunnerType.First),
            EvenFooterId?.AsFooterReference(RunnerType.Even),
            this.Select(e => e.ToXElement()).ToArray<object>()
        ]);
    }

    public override string ToString()
    {
        StringBuilder builder = new();

        builder.Append(nameof(SectionProperties));
        builder.Append(" { ");
        // Output looks like "SectionProperties { IsEmpty = False, DefaultHeaderId = ...,
        // EvenFooterId = ... }".
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }

        builder.Append('}');
        return builder.ToString();
    }

    protected override bool PrintMembers(StringBuilder builder)
    {
        // The base always returns true after writing IsEmpty, so the separator is always added
        // before the ids.
        if (base.PrintMembers(builder))
        {
            builder.Append(", ");
        }

        builder.Append($"{nameof(DefaultHeaderId)} = ");
        // A null id appends nothing, leaving for example "DefaultHeaderId = , FirstHeaderId = ".
        builder.Append(DefaultHeaderId);
        builder.Append($", {nameof(FirstHeaderId)} = ");
        builder.Append(FirstHeaderId);
        builder.Append($", {nameof(EvenHeaderId)} = ");
        builder.Append(EvenHeaderId);
        builder.Append($", {nameof(DefaultFooterId)} = ");
        builder.Append(DefaultFooterId);
        builder.Append($", {nameof(FirstFooterId)} = ");
        builder.Append(FirstFooterId);
        builder.Append($", {nameof(EvenFooterId)} = ");
        builder.Append(EvenFooterId);

        return true;
    }

    public override int GetHashCode()
    {
        // Starts from the base hash, then folds in each id in the fixed order header Default,
        // First, Even, then footer Default, First, Even. Before each addition the running value is
        // multiplied by -1521134295, so swapping two equal-typed ids changes the result.
        return ((((((((base.GetHashCode() * -1521134295)
                        + EqualityComparer<HeaderId?>.Default.GetHashCode(DefaultHeaderId)) * -1521134295)
                    + EqualityComparer<HeaderId?>.Default.GetHashCode(FirstHeaderId)) * -1521134295)
                + EqualityComparer<HeaderId?>.Default.GetHashCode(EvenHeaderId)) * -1521134295
               + EqualityComparer<FooterId?>.Default.GetHashCode(DefaultFooterId)) * -1521134295
               + EqualityComparer<FooterId?>.Default.GetHashCode(FirstFooterId)) * -1521134295
               + EqualityComparer<FooterId?>.Default.GetHashCode(EvenFooterId);
    }

    public bool Equals(SectionProperties? other)
    {
        // base.Equals returns false for a null other before any id is read, and it also compares
        // the property sets. After that, all six ids must match pairwise.
        return ReferenceEquals(this, other)
               || (base.Equals(other)
                   && EqualityComparer<HeaderId?>.Default.Equals(DefaultHeaderId, other.DefaultHeaderId)
                   && EqualityComparer<HeaderId?>.Default.Equals(FirstHeaderId, other.FirstHeaderId)
                   && EqualityComparer<HeaderId?>.Default.Equals(EvenHeaderId, other.EvenHeaderId)
                   && EqualityComparer<FooterId?>.Default.Equals(DefaultFooterId, other.DefaultFooterId)
                   && EqualityComparer<FooterId?>.Default.Equals(FirstFooterId, other.FirstFooterId)
                   && EqualityComparer<FooterId?>.Default.Equals(EvenFooterId, other.EvenFooterId));
    }
}
