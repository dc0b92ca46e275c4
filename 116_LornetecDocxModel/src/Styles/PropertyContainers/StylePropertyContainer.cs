/*
 * Forms the base of the immutable property containers: a record wrapping an OrderingSet of style
 * properties whose order comes from the Ordering passed to the constructor. Reads are delegated to
 * the set by property type. Each With or Without method clones the record with a with-expression
 * and then swaps in the set that the OrderingSet operation returns, so derived records keep their
 * own extra fields. The generic subclass re-exposes those methods returning TSelf and limits
 * equality to containers of the same TSelf.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Lornetec.Docx.Model.Extensions;
using Lornetec.Docx.Model.Styles.Properties;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.PropertyContainers;

public abstract record StylePropertyContainer : IEnumerable<StyleProperty>, IEquatable<StylePropertyContainer>
{
    /// <summary>
    /// Assigned only in the constructors and, on a freshly made clone, by the With and Without
    /// methods.
    /// </summary>
    private OrderingSet<StyleProperty> _Properties
    {
        get;
        set;
    }

    public abstract XElement ToXElement();
    public abstract bool IsEmpty { get; }

    protected virtual Type EqualityContract => typeof(StylePropertyContainer);

    internal StylePropertyContainer(Ordering ordering, IEnumerable<StyleProperty> styleProperties)
    {
        _Properties = new OrderingSet<StyleProperty>(ordering, styleProperties);
    }

    public T Get<T>() where T : StyleProperty
    {
        return _Properties.Get<T>();
    }

    public bool TryGet<T>([NotNullWhen(true)] out T? property) where T : StyleProperty
    {
        return _Properties.TryGet(out property);
    }

    public T? GetValueOrDefault<T>() where T : StyleProperty
    {
        return _Properties.GetValueOrDefault<T>();
    }

    public bool Contains<T>() where T : StyleProperty
    {
        return _Properties.Contains<T>();
    }

    public StylePropertyContainer WithProperty(StyleProperty property)
    {
        // The with-expression clones through the runtime type, so a SectionProperties stays a
        // SectionProperties with its ids. Only the clone's set is replaced; the original's field
        // is not reassigned.
        StylePropertyContainer copy = this with { };
        copy._Properties = _Properties.With(property);
        return copy;
    }

    public StylePropertyContainer WithProperties(IEnumerable<StyleProperty> properties)
    {
        StylePropertyContainer copy = this with { };
        // Applies each property in turn, starting from the current set; an empty sequence gives a
        // clone holding the same set.
        copy._Properties = properties.Aggregate(_Properties, static (result, prop) => result.With(prop));
        return copy;
    }

    public StylePropertyContainer WithoutProperty<T>() where T : StyleProperty
    {
        StylePropertyContainer copy = this with { };
        copy._Properties = _Properties.Without<T>();
        return copy;
    }

    public IEnumerator<StyleProperty> GetEnumerator()
    {
        return _Properties.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() =>
        GetEnumerator();

    public static IEnumerable<(StyleProperty?, StyleProperty?)> Zip(
        StylePropertyContainer? left,
        StylePropertyContainer? right)
    {
        // A null container is passed on as a null set.
        return OrderingSet<StyleProperty>.Zip(left?._Properties, right?._Properties);
    }

    public static IEnumerable<(StyleProperty?, StyleProperty?, StyleProperty?)> Zip(
        StylePropertyContainer? left,
        StylePropertyContainer? middle,
        StylePropertyContainer? right)
    {
        return OrderingSet<StyleProperty>.Zip(left?._Properties, middle?._Properties, right?._Properties);
    }

    public override string ToString()
    {
        // Renders formatted WML; the generic subclass overrides this with record-style text.
        return ToXElement().ToFormattedWml();
    }

    protected virtual bool PrintMembers(StringBuilder builder)
    {
        // Throws InsufficientExecutionStackException when the stack is nearly exhausted, rather
        // than overflowing during deeply nested printing.
        RuntimeHelpers.EnsureSufficientExecutionStack();

        builder.Append($"{nameof(IsEmpty)} = ");
        builder.Append(IsEmpty);

        // Returning true tells overriding callers that a member was written, so they add their
        // separators.
        return true;
    }

    public override int GetHashCode()
    {
        // Mixes the type contract into the set's hash, so equal sets in different container kinds
        // usually hash differently.
        return (EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295)
               + EqualityComparer<OrderingSet<StyleProperty>>.Default.GetHashCode(_Properties);
    }

    /// <summary>
    /// Requires a non-null other, the same EqualityContract, and sets that are equal under
    /// OrderingSet's default comparer.
    /// </summary>
    public virtual bool Equals(StylePropertyContainer? other)
        => ReferenceEquals(this, other)
           || (other is not null && EqualityContract == other.EqualityContract
               && EqualityComparer<OrderingSet<StyleProperty>>.Default.Equals(_Properties, other._Properties));

    protected StylePropertyContainer(StylePropertyContainer original)
    {
        // Shares the set reference; the With and Without methods then replace it on the copy only.
        _Properties = original._Properties;
    }
}

public abstract record StylePropertyContainer<TSelf>
    : StylePropertyContainer, IEquatable<StylePropertyContainer<TSelf>>
    where TSelf : StylePropertyContainer<TSelf>
{
    /// <summary>
    /// Makes containers with different TSelf types unequal even when their property sets are
    /// identical.
    /// </summary>
    protected override Type EqualityContract => typeof(StylePropertyContainer<TSelf>);

    internal StylePropertyContainer(Ordering ordering, IEnumerable<StyleProperty> styleProperties)
        : base(ordering, styleProperties)
    {
    }

    /// <summary>
    /// The cast holds because the base clones through the runtime type, which is TSelf when the
    /// subclass passes itself as TSelf.
    /// </summary>
    public new TSelf WithProperty(StyleProperty property) => (TSelf)base.WithProperty(property);
    public new TSelf WithProperties(IEnumerable<StyleProperty> properties) => (TSelf)base.WithProperties(properties);

    public new TSelf WithoutProperty<T>() where T : StyleProperty =>
        (TSelf)base.WithoutProperty<T>();

    /// <summary>
    /// Short aliases for the TSelf-returning WithProperty, WithProperties and WithoutProperty.
    /// </summary>
    public TSelf With(StyleProperty property) => WithProperty(property);

    public TSelf With(IEnumerable<StyleProperty> properties) => WithProperties(properties);

    public TSelf Without<T>() where T : StyleProperty => WithoutProperty<T>();

    public override string ToString()
    {
        StringBuilder builder = new();

        // Prints the non-generic name, as in "StylePropertyContainer { IsEmpty = True }"; derived
        // records override this with their own name.
        builder.Append(nameof(StylePropertyContainer));
        builder.Append(" { ");
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }

        builder.Append('}');
        return builder.ToString();
    }

    protected override bool PrintMembers(StringBuilder builder)
    {
        return base.PrintMembers(builder);
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

    public virtual bool Equals(StylePropertyContainer<TSelf>? other)
        => ReferenceEquals(this, other) || base.Equals(other);

    protected StylePropertyContainer(StylePropertyContainer<TSelf> original)
        : base(original)
    {
    }
}
